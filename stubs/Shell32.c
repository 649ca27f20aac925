/*
 * Stand-in for Windows' Shell32.dll FindExecutable, built as libShell32.so, which Mono loads for
 * DllImport("Shell32.dll") when it stands beside the assembly.
 *
 * For a file (taken relative to dir when not rooted): missing: 2; executable: its own path;
 * otherwise the MIME type of its extension from /etc/mime.types and that type's program from the
 * mailcap files (MAILCAPS, else ~/.mailcap then /etc/mailcap), found on PATH: the path and 42.
 * No type or no program: 31.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

#define RESULT_SIZE 255
#define SE_ERR_FNF 2
#define SE_ERR_NOASSOC 31
#define FOUND 42

/* Copies text into the caller's buffer. */
static void put_result(char *result, const char *text)
{
	strncpy(result, text, RESULT_SIZE - 1);
	result[RESULT_SIZE - 1] = '\0';
}

/* Finds the MIME type of an extension in /etc/mime.types: "type ext ext ...". */
static int mime_type(const char *ext, char *type, size_t size)
{
	FILE *f = fopen("/etc/mime.types", "r");
	char line[1024];
	int found = 0;
	if (f == NULL)
		return 0;
	while (!found && fgets(line, sizeof line, f) != NULL)
	{
		char *word;
		char *save;
		if (line[0] == '#')
			continue;
		word = strtok_r(line, " \t\r\n", &save);
		if (word == NULL)
			continue;
		snprintf(type, size, "%s", word);
		while (!found && (word = strtok_r(NULL, " \t\r\n", &save)) != NULL)
			found = strcasecmp(word, ext) == 0;
	}
	fclose(f);
	return found;
}

/* Finds a program on PATH. */
static int on_path(const char *program, char *path, size_t size)
{
	const char *list = getenv("PATH");
	char *copy;
	char *dir;
	char *save;
	int found = 0;
	if (strchr(program, '/') != NULL)
	{
		snprintf(path, size, "%s", program);
		return access(path, X_OK) == 0;
	}
	if (list == NULL)
		return 0;
	copy = strdup(list);
	for (dir = strtok_r(copy, ":", &save); !found && dir != NULL; dir = strtok_r(NULL, ":", &save))
	{
		snprintf(path, size, "%s/%s", dir, program);
		found = access(path, X_OK) == 0;
	}
	free(copy);
	return found;
}

/* Finds the program of a MIME type in one mailcap file: "type; command %s; ...", type may be "major/*". */
static int mailcap_program(const char *file, const char *type, char *path, size_t size)
{
	FILE *f = fopen(file, "r");
	char line[2048];
	size_t major = strcspn(type, "/");
	int found = 0;
	if (f == NULL)
		return 0;
	while (!found && fgets(line, sizeof line, f) != NULL)
	{
		char *entry_type;
		char *command;
		char *program;
		char *save;
		if (line[0] == '#' || strchr(line, ';') == NULL)
			continue;
		entry_type = strtok_r(line, ";", &save);
		command = strtok_r(NULL, ";", &save);
		while (entry_type != NULL && isspace((unsigned char)*entry_type))
			entry_type++;
		entry_type[strcspn(entry_type, " \t")] = '\0';
		if (command == NULL || !(strcasecmp(entry_type, type) == 0
			|| (strncasecmp(entry_type, type, major + 1) == 0 && strcmp(entry_type + major + 1, "*") == 0)))
			continue;
		program = strtok_r(command, " \t\r\n", &save);
		found = program != NULL && on_path(program, path, size);
	}
	fclose(f);
	return found;
}

/* Windows' FindExecutable: the program that opens the file. */
int FindExecutable(const char *file, const char *dir, char *result)
{
	char full[4096];
	char type[256];
	char program[4096];
	const char *dot;
	const char *mailcaps = getenv("MAILCAPS");
	result[0] = '\0';
	if (file[0] != '/' && dir != NULL && dir[0] != '\0')
		snprintf(full, sizeof full, "%s/%s", dir, file);
	else
		snprintf(full, sizeof full, "%s", file);
	if (access(full, F_OK) != 0)
		return SE_ERR_FNF;
	if (access(full, X_OK) == 0)
	{
		put_result(result, full);
		return FOUND;
	}
	dot = strrchr(full, '.');
	if (dot == NULL || strchr(dot, '/') != NULL || !mime_type(dot + 1, type, sizeof type))
		return SE_ERR_NOASSOC;
	if (mailcaps != NULL)
	{
		char *copy = strdup(mailcaps);
		char *save;
		char *one;
		int found = 0;
		for (one = strtok_r(copy, ":", &save); !found && one != NULL; one = strtok_r(NULL, ":", &save))
			found = mailcap_program(one, type, program, sizeof program);
		free(copy);
		if (!found)
			return SE_ERR_NOASSOC;
	}
	else
	{
		char home[4096];
		snprintf(home, sizeof home, "%s/.mailcap", getenv("HOME") ? getenv("HOME") : "");
		if (!mailcap_program(home, type, program, sizeof program) && !mailcap_program("/etc/mailcap", type, program, sizeof program))
			return SE_ERR_NOASSOC;
	}
	put_result(result, program);
	return FOUND;
}
