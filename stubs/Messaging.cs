// Stand-in for the maker's Sage.Messaging library: a local message board whose responders, subscribed
// by the host, answer messages by id; written from the calls that tsShellTasks makes.
using System;
using System.Collections;
using System.Xml;

namespace Sage.Messaging
{
	/// <summary>
	/// Describes the type of a message.
	/// </summary>
	public interface IMessageTypeDescriptor
	{
		/// <summary>The message id.</summary>
		string MessageId { get; set; }
		/// <summary>The descriptor as XML.</summary>
		string Xml { get; }
	}

	/// <summary>
	/// A message type descriptor written as &lt;MessageType MessageId="..."/&gt;.
	/// </summary>
	public class MessageTypeDescriptor : IMessageTypeDescriptor
	{
		private string _messageId;

		/// <summary>The message id.</summary>
		public string MessageId
		{
			get { return _messageId; }
			set { _messageId = value; }
		}

		/// <summary>The descriptor as XML.</summary>
		public string Xml
		{
			get
			{
				XmlDocument document = new XmlDocument();
				XmlElement element = document.CreateElement("MessageType");
				element.SetAttribute("MessageId", _messageId);
				return element.OuterXml;
			}
		}
	}

	/// <summary>
	/// A named return parameter of a response.
	/// </summary>
	public class MessageParameter
	{
		private readonly string _name;
		private readonly string _text;

		/// <summary>Creates a parameter.</summary>
		public MessageParameter(string name, string text)
		{
			_name = name;
			_text = text;
		}

		/// <summary>The parameter's name.</summary>
		public string Name
		{
			get { return _name; }
		}

		/// <summary>The parameter's value.</summary>
		public string Text
		{
			get { return _text; }
		}
	}

	/// <summary>
	/// The return parameters of a response.
	/// </summary>
	public class MessageParameterCollection : CollectionBase
	{
		/// <summary>Adds a parameter.</summary>
		public void Add(string name, string text)
		{
			List.Add(new MessageParameter(name, text));
		}

		/// <summary>The parameter of the name, or null.</summary>
		public MessageParameter Find(string name)
		{
			foreach (MessageParameter parameter in List)
			{
				if (parameter.Name == name)
				{
					return parameter;
				}
			}
			return null;
		}
	}

	/// <summary>
	/// A responder's answer to a message.
	/// </summary>
	public class MessageResponse
	{
		private readonly bool _success;
		private readonly MessageParameterCollection _returnParams = new MessageParameterCollection();

		/// <summary>Creates a response.</summary>
		public MessageResponse(bool success)
		{
			_success = success;
		}

		/// <summary>Whether the responder handled the message.</summary>
		public bool Success
		{
			get { return _success; }
		}

		/// <summary>The named return parameters.</summary>
		public MessageParameterCollection ReturnParams
		{
			get { return _returnParams; }
		}
	}

	/// <summary>
	/// Answers a message: gets the message's parameter, returns a response.
	/// </summary>
	public delegate MessageResponse MessageResponder(object param);

	/// <summary>
	/// The responses to a message.
	/// </summary>
	public class MessageResponseCollection : CollectionBase
	{
		/// <summary>Collects the responses.</summary>
		public MessageResponseCollection(ICollection responses)
		{
			foreach (MessageResponse response in responses)
			{
				List.Add(response);
			}
		}

		/// <summary>The response at the index.</summary>
		public MessageResponse Item(int index)
		{
			return (MessageResponse)List[index];
		}

		/// <summary>The successful responses.</summary>
		public MessageResponseCollection Successes
		{
			get
			{
				ArrayList successes = new ArrayList();
				foreach (MessageResponse response in List)
				{
					if (response.Success)
					{
						successes.Add(response);
					}
				}
				return new MessageResponseCollection(successes);
			}
		}

		/// <summary>The number of successful responses.</summary>
		public int SuccessCount
		{
			get { return Successes.Count; }
		}
	}

	/// <summary>
	/// A local message board: responders subscribe to message ids.
	/// </summary>
	public class MessageBoard
	{
		private readonly Hashtable _responders = new Hashtable();

		/// <summary>
		/// Subscribes a responder to a message id.
		/// </summary>
		public void Subscribe(string messageId, MessageResponder responder)
		{
			lock (_responders)
			{
				_responders[messageId] = (MessageResponder)_responders[messageId] + responder;
			}
		}

		/// <summary>
		/// Sends a message, described by its type descriptor's XML, with a parameter to the responders of its id.
		/// </summary>
		/// <returns>The responses.</returns>
		public MessageResponse[] SendMessage(string messageXml, object param)
		{
			XmlDocument document = new XmlDocument();
			document.LoadXml(messageXml);
			MessageResponder responders;
			lock (_responders)
			{
				responders = (MessageResponder)_responders[document.DocumentElement.GetAttribute("MessageId")];
			}
			if (responders == null)
			{
				return new MessageResponse[0];
			}
			Delegate[] list = responders.GetInvocationList();
			MessageResponse[] responses = new MessageResponse[list.Length];
			for (int i = 0; i < list.Length; i++)
			{
				responses[i] = ((MessageResponder)list[i])(param);
			}
			return responses;
		}
	}

	/// <summary>
	/// Dispatches messages to a target.
	/// </summary>
	public interface IMessageTargetDispatcher
	{
	}

	/// <summary>
	/// An object that has a message target dispatcher.
	/// </summary>
	public interface IMessageTargetDispatcherProvider
	{
		/// <summary>The dispatcher.</summary>
		IMessageTargetDispatcher MessageTargetDispatcher { get; }
	}

	/// <summary>
	/// A message target dispatcher on a message board.
	/// </summary>
	public class MessageTargetDispatcher : IMessageTargetDispatcher
	{
		private readonly MessageBoard _board;

		/// <summary>Creates a dispatcher on the board.</summary>
		public MessageTargetDispatcher(MessageBoard board)
		{
			_board = board;
		}
	}
}
