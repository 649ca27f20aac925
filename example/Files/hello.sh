#!/bin/sh
# The example's external application: logs that it ran, with its arguments and working directory.
echo "$(date '+%T') hello.sh ran in $PWD with: $*" >> "${TMPDIR:-/tmp}/AppShellExample.log"
