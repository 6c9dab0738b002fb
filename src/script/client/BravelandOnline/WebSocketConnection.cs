using System;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LitJson;
using UnityEngine;

namespace BravelandOnline
{
	/// <summary>
	/// A websocket to the duel server that the game polls from its frames. The socket works on the thread pool; what it
	/// brings waits until a frame takes it: onEvent's handlers see each event first and keep it by returning true, the rest
	/// wait for GetEvent. As a yield instruction the connection waits until an event is there or the socket is gone.
	/// Sent messages go out in order of priority (lower first), in the order sent within one priority.
	/// </summary>
	public class WebSocketConnection : CustomYieldInstruction, IDisposable
	{
		struct Outgoing
		{
			public int priority;
			public byte[] data;
			public int closeCode;
			public string closeReason;
		}

		readonly Uri _uri;
		readonly ClientWebSocket _socket = new ClientWebSocket();
		readonly CancellationTokenSource _cancel = new CancellationTokenSource();
		readonly Queue<WebSocketEvent> _received = new Queue<WebSocketEvent>();
		/// <summary>
		/// The _received lock guards both queues and _ended.
		/// </summary>
		readonly Queue<WebSocketEvent> _events = new Queue<WebSocketEvent>();
		readonly List<Outgoing> _outgoing = new List<Outgoing>();
		/// <summary>
		/// Counts queued outgoing items, so SendLoop always finds _outgoing[0] after each wait.
		/// </summary>
		readonly SemaphoreSlim _pending = new SemaphoreSlim(0);
		bool _started;
		bool _ended;

		public WebSocketConnection(string url)
		{
			_uri = new Uri(url);
		}

		public event WebSocketConnectionEventHandler onEvent;

		public override bool keepWaiting
		{
			get
			{
				// Polling runs the handlers on the thread that checks keepWaiting.
				Pump();
				lock (_received)
					return _events.Count == 0 && !_ended;
			}
		}

		/// <summary>Opens the socket; an Open or an Error event tells how it went.</summary>
		public WebSocketConnection Connect()
		{
			if (!_started)
			{
				_started = true;
				Task.Run(Run);
			}
			return this;
		}

		/// <summary>Sends the message once the socket is open; waits, as a yield instruction, for the next event (the answer).</summary>
		public WebSocketConnection Send(JValue message, int priority)
		{
			Enqueue(new Outgoing { priority = priority, data = Encoding.UTF8.GetBytes(message.ToJson()) });
			return this;
		}

		/// <summary>Closes the socket with the code and reason given once what was sent before has gone out.</summary>
		public void Disconnect(int code, string reason)
		{
			Enqueue(new Outgoing { priority = int.MaxValue, closeCode = code, closeReason = reason });
		}

		public bool GetEvent(out WebSocketEvent e)
		{
			Pump();
			lock (_received)
			{
				if (_events.Count > 0)
				{
					e = _events.Dequeue();
					return true;
				}
			}
			e = default(WebSocketEvent);
			return false;
		}

		public void Dispose()
		{
			// Dispose runs only once. If Run never started, no Error would come from it, so one is
			// queued here to end the waits.
			if (_cancel.IsCancellationRequested)
				return;
			_cancel.Cancel();
			_socket.Abort();
			if (!_started)
				End(new WebSocketEvent { type = WebSocketEventType.Error, stringValue = "disposed" });
		}

		void Enqueue(Outgoing outgoing)
		{
			lock (_outgoing)
			{
				// Inserted after every entry of equal or lower priority, so order is kept within a
				// priority. A Disconnect goes after everything queued before it.
				var at = _outgoing.FindIndex(o => o.priority > outgoing.priority);
				_outgoing.Insert(at < 0 ? _outgoing.Count : at, outgoing);
			}
			_pending.Release();
		}

		// Hands what the socket brought to the handlers, and keeps what they leave for GetEvent.
		void Pump()
		{
			while (true)
			{
				WebSocketEvent e;
				lock (_received)
				{
					if (_received.Count == 0)
						return;
					e = _received.Dequeue();
				}
				var handlers = onEvent;
				// Handlers run outside the lock, so they can call back into the connection.
				if (handlers != null && handlers(ref e))
					continue;
				lock (_received)
					_events.Enqueue(e);
			}
		}

		void Add(WebSocketEvent e)
		{
			lock (_received)
				_received.Enqueue(e);
		}

		void End(WebSocketEvent e)
		{
			lock (_received)
			{
				// Only the first end event is kept; later errors are dropped.
				if (_ended)
					return;
				_ended = true;
				_received.Enqueue(e);
			}
		}

		async Task Run()
		{
			try
			{
				await _socket.ConnectAsync(_uri, _cancel.Token);
			}
			catch (Exception exception)
			{
				End(new WebSocketEvent { type = WebSocketEventType.Error, stringValue = exception.Message });
				return;
			}
			Add(new WebSocketEvent { type = WebSocketEventType.Open });
			var sending = Task.Run(SendLoop);
			await ReceiveLoop();
			// Once receiving ends, the cancel wakes SendLoop from its wait so Run can finish.
			_cancel.Cancel();
			await sending;
		}

		async Task ReceiveLoop()
		{
			var buffer = new byte[16 * 1024];
			var text = new StringBuilder();
			var decoder = Encoding.UTF8.GetDecoder();
			// The decoder keeps a split UTF-8 sequence across frames and flushes it at the end of
			// a message. The char buffer fits one full byte buffer.
			var chars = new char[Encoding.UTF8.GetMaxCharCount(buffer.Length)];
			try
			{
				while (true)
				{
					var received = await _socket.ReceiveAsync(new ArraySegment<byte>(buffer), _cancel.Token);
					if (received.MessageType == WebSocketMessageType.Close)
					{
						End(new WebSocketEvent
						{
							type = WebSocketEventType.Close,
							intValue = (int)(_socket.CloseStatus ?? WebSocketCloseStatus.Empty),
							stringValue = _socket.CloseStatusDescription,
						});
						// Answers the server's close so the handshake completes.
						if (_socket.State == WebSocketState.CloseReceived)
							await _socket.CloseOutputAsync(_socket.CloseStatus ?? WebSocketCloseStatus.NormalClosure, _socket.CloseStatusDescription, CancellationToken.None);
						return;
					}
					var count = decoder.GetChars(buffer, 0, received.Count, chars, 0, received.EndOfMessage);
					text.Append(chars, 0, count);
					if (!received.EndOfMessage)
						continue;
					var message = text.ToString();
					text.Length = 0;
					// If parsing throws, the catch below ends the connection with an Error event.
					Add(new WebSocketEvent { type = WebSocketEventType.Message, stringValue = message, jsonValue = JValue.FromJson(message) });
				}
			}
			catch (Exception exception)
			{
				End(new WebSocketEvent { type = WebSocketEventType.Error, stringValue = exception.Message });
			}
		}

		async Task SendLoop()
		{
			try
			{
				while (true)
				{
					await _pending.WaitAsync(_cancel.Token);
					Outgoing next;
					lock (_outgoing)
					{
						next = _outgoing[0];
						_outgoing.RemoveAt(0);
					}
					if (next.data == null)
					{
						// After the close frame the loop stops, so anything queued after a
						// Disconnect is never sent.
						await _socket.CloseOutputAsync((WebSocketCloseStatus)next.closeCode, next.closeReason, _cancel.Token);
						return;
					}
					await _socket.SendAsync(new ArraySegment<byte>(next.data), WebSocketMessageType.Text, true, _cancel.Token);
				}
			}
			catch (Exception)
			{
				// The socket is gone: the receiving side tells it.
			}
		}
	}
}
