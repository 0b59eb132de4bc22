using System;
using System.Threading;
using System.Collections.Generic;
using Evratra.Secretary.Common;
using Evratra.Secretary.UniView;
using Evratra.Secretary.BlackBox;

namespace Evratra.Secretary.App
{
	/// <summary>
	/// A wrapper around a <see cref="UniViewer"/>
	/// </summary>
	public class ViewManager
	{
		/// <summary>
		/// The action loop runs commands queued by WritePipe; loads and finds run on their own
		/// threads, and each is stopped when a newer command arrives: a load or find whose run
		/// number is no longer the latest does not reach the viewer, and the viewer does one
		/// thing at a time.
		/// </summary>
		Thread loadThread;
		Thread findThread;
		Thread actionloop;
		int loadRun, findRun;
		readonly object viewLock = new object();
		volatile bool closed;
		UniViewer view;
		/// <summary>
		/// Static, so every ViewManager shares one event and the last viewer to report sets
		/// SearchIndex and SearchCount.
		/// </summary>
		public static event SearchOutChanged SearchOutChanged;	
		WeakEventListener<EventArgs> viewSearchOutListener;
		public UniViewer View { get { return view; } }
		public static int SearchIndex { get; set; }
        public static int SearchCount { get; set; }


		/// <summary>
		/// The viewer is created on the calling thread, but loads and searches run on it from
		/// background threads.
		/// </summary>
		public ViewManager()
		{
			view = new UniViewer();

            view.SetCache(Domain.Model.DataPath + "Scratch\\InView");
			
			// The listener is kept in a field; the manager holds it weakly, so it must stay
			// referenced while the view is in use.
			viewSearchOutListener = new WeakEventListener<EventArgs>(view_SearchOutChanged);
			ViewSearchOutChangedManager.AddListener(view, viewSearchOutListener);
		}

		void view_SearchOutChanged(object sender, EventArgs args)
		{
			SearchIndex = view.SearchIndex;
			SearchCount = view.SearchCount;
			if (SearchOutChanged != null)
				SearchOutChanged(this, new EventArgs());
		}

		/// <summary>
		/// When true, the loop waits 300 ms before it drains the queue, so quick successive loads
		/// collapse into the last one.
		/// </summary>
		bool sleep = true;
		volatile string lastFind = "";
		/// <summary>
		/// Written by callers and read by the action loop; every change and every Dequeue takes
		/// this queue's lock, and lastFind is set under it too.
		/// </summary>
		Queue<string> buffer = new Queue<string>();

		/// <summary>
		/// Queues a search for the previous occurrence of the given word
		/// </summary>
		/// <param name="word">Word to search for</param>
		/// <returns>Always 0</returns>
        public int FindPrevious(string word)
		{
			WritePipe("FindPrevious " + word);
			return 0;
		}

		/// <summary>
		/// Queues a search for the next occurrence of the word; it always returns 0.
		/// </summary>
		public int FindNext(string word)
		{
			WritePipe("FindNext " + word);
			return 0;
		}

		/// <summary>
		/// Queues a search that starts over. Find calls FindNext with an empty string first, then
		/// with the word.
		/// </summary>
		public int FindNew(string word)
		{
			WritePipe("FindNew " + word);
			return 0;
		}

		public void LoadEmpty()
		{
			WritePipe("LoadEmpty");
		}

		public void LoadDirectory(string path)
		{
			WritePipe("LoadDirectory "+path);
		}

		public void LoadFile(string filePath)
		{
			WritePipe("LoadFile " + filePath);
		}

		public void LoadHtml(string html)
		{
			WritePipe("LoadHtml " + html);
		}

		public void Close()
		{
			WritePipe("Close");
		}

		public void Translucent()
		{
			WritePipe("Translucent");
		}

		/// <summary>
		/// Starts the loop thread only if none is running; it ends only when the manager is closed
		/// or the process exits.
		/// </summary>
		private void LoopBuffer()
		{
			if (actionloop == null || !actionloop.IsAlive)
			{
				actionloop = new Thread(() =>
				{
					while(!closed)
					{
						try
						{
							// Each pass sets sleep back to false, so a Load that arrives during
							// the 300 ms wait gives one more wait.
							while(sleep)
							{
								sleep = false;
								Thread.Sleep(300);
							}
							if (buffer.Count == 0)
							{
								Thread.Sleep(200);
							}
							while (buffer.Count > 0)
							{
								string s;
								lock (buffer)
								{
									if (buffer.Count == 0) break;
									s = buffer.Dequeue();
								}
								if (s.StartsWith("Load"))
								{
									int run = Interlocked.Increment(ref loadRun);
									Interlocked.Increment(ref findRun);
									
									loadThread = new Thread(() => LoadDoc(s, run));
									loadThread.IsBackground = true;
									loadThread.Start();
								}
								else if (s.StartsWith("Find"))
								{
									// When conversion is needed, the search runs once right here
									// on the loop thread, then again on a low-priority thread if
									// it is still the latest request.
									if (View.IsConversionNeeded())
									{
										Find(s, findRun);
										// Only the most recent Find request gets a thread; an
										// older one already passed over by a newer request is
										// dropped.
										if (s.Equals(lastFind))
										{
											int run = Interlocked.Increment(ref findRun);
											findThread = new Thread(() => Find(s, run));
											findThread.IsBackground = true;
											findThread.Priority = ThreadPriority.Lowest;
											findThread.Start();
										}
									}
									else if (s.Equals(lastFind))
									{
										int run = Interlocked.Increment(ref findRun);
										findThread = new Thread(() => Find(s, run));
										findThread.IsBackground = true;
										findThread.Priority = ThreadPriority.Lowest;
										findThread.Start();
									}
								}
									
							}
						}
						catch (Exception ex)
						{ LLog.ErrorException(ex.Message, ex); }
					}
				});
				
				actionloop.Priority = ThreadPriority.Normal;
				actionloop.IsBackground = true;
				actionloop.Name = "ViewManagerActionLoop";
				actionloop.Start();
			}
		}

		/// <summary>
		/// Stops all three threads and disposes the view; nothing is queued after Close.
		/// </summary>
		private void CloseProg()
		{
			closed = true;
			Interlocked.Increment(ref loadRun);
			Interlocked.Increment(ref findRun);
			if (this.View != null)
				View.Dispose();
		}

		/// <summary>
		/// Only LoadEmpty, LoadFile and LoadHtml are handled; LoadDirectory is dequeued but loads
		/// nothing.
		/// </summary>
		private void LoadDoc(string s, int run)
		{
			try
			{
				lock (viewLock)
				{
				if (run != loadRun || closed) return;
				if (s.StartsWith("LoadEmpty"))
				{
					View.LoadEmpty();
				}
				if (s.StartsWith("LoadFile"))
				{
					// 9 is the length of "LoadFile " with its space; for "LoadFile C:\a.txt" the
					// path is "C:\a.txt".
					View.LoadFile(s.Substring(9));
				}
				if (s.StartsWith("LoadHtml"))
				{
					View.LoadHtml(s.Substring(9));
				}
				}
			}
			catch (Exception ex)
			{ LLog.ErrorException(ex.Message, ex); }
		}

		private void Find(string s, int run)
		{
			try
			{
				lock (viewLock)
				{
				if (run != findRun || closed) return;
				if (s.StartsWith("FindNew"))
				{
					View.FindNext("");
					// 8 is the length of "FindNew ", 9 of "FindNext " and 13 of "FindPrevious ".
					View.FindNext(s.Substring(8));
				}
				else if (s.StartsWith("FindNext"))
				{
					View.FindNext(s.Substring(9));
				}
				else if (s.StartsWith("FindPrevious"))
				{
					View.FindPrevious(s.Substring(13));
				}
				}
			}
			catch (Exception ex)
			{ LLog.ErrorException(ex.Message, ex); }
		}
		/// <summary>
		/// Commands are the verb, a space and the argument; every Load empties the queue, so any
		/// Find queued before it is lost.
		/// </summary>
		private void WritePipe(string data)
		{
			lock (buffer)
			{
			if (data.StartsWith("Find"))
				lastFind = data;
			if (data.StartsWith("Load"))
			{
				sleep = true;
				buffer.Clear();
			}
			// Close runs at once on the caller's thread instead of being queued.
			if (data.StartsWith("Close"))
			{
				CloseProg();
				return;
			}
			buffer.Enqueue(data);
			LoopBuffer();
			}
		}
	}
}
