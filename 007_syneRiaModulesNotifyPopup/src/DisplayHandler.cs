using System;
using System.Collections;
using System.Windows.Forms;
using System.Threading;

namespace syneRia.Modules.NotifyPopup
{
	/// <summary>
	/// Handles showing and animating display forms
	/// </summary>
	public class DisplayHandler
	{
		/// <summary>The milliseconds that the thread shall wait before a refresh</summary>
		private static int threadRefreshRateMoving = 40;
		/// <summary>The milliseconds that the thread shall wait before a refresh, when the current displaying forms are static</summary>
		/// <remarks>
		/// This value can be much higher then threadRefreshRateMoving because forms are static only when they are each perfectly stacked on top of each other without any gaps between the Bottom and the Top of two forms.  In this case, any new form shall be attached to the form one level below without any upward/downward movement animation.  This state is only ended when the configured form timeout, for either the top or the form ust beneath it occurs, calling the Closed event of the form.  In this event form_Closed, the animation of the containing forms is started again.
		/// </remarks>
		private static int threadRefreshRateIdle = 500;
		/// <summary>The pixels that a form moves upwards when displaying (when showing a new form)</summary>
		private static int movementUpPerInteration = 20;
		/// <summary>The pixels that a form moves downwards when hiding (when closing a form that has forms above it)</summary>
		private static int movementDownPerInteration = 40; 

		/// <summary>The DisplayForm objects that shall be displayed but aren't yet because they were added by calling SendToDisplay while another form was displayed</summary>
		private ArrayList _displayFormsToBeShown;
		/// <summary>The DisplayForm objects that are currently displayed with their relative position to the bottom of the working area of the screen</summary>
		private ArrayList _displayForms;
		/// <summary>Translates the form object to the DisplayForm objects. This is used to get the assigned DisplayForm when the forms Closed event is called</summary>
		private Hashtable _formToDisplayForm;

		/// <summary>Indicates whether the forms that are currently displayed are static or not. If forms are static it means that there are no forms that are currently interated to change their bottom (they are positioned only where the should be be).</summary>
		private bool _currentDisplayedFormsStatic = true;
		/// <summary>The thread object that displays all forms</summary>
		private Thread _thread;
		/// <summary>The synchronization object that is used to wake up the display thread</summary>
		private object _threadLock;

		/// <summary>The screen to which are all forms displayed</summary>
		private Screen _screen;
		public Screen Screen
		{
			get
			{
				return _screen;
			}
		}
		
		private bool _running;
		/// <summary>The index of the screen to display to</summary>
		private int _screenIndex;

		/// <summary>
		/// Starts a new thread to display the forms that are added
		/// </summary>
		/// <param name="screenIndex">The index of the screen to display to. An invalid index selects the primary screen</param>
		public DisplayHandler(int screenIndex)
		{
			this._screenIndex = screenIndex;

			// refresh the screen
			refreshScreen();

			// initialize the handling arraylists
			this._displayFormsToBeShown = new ArrayList();
			this._displayForms = new ArrayList();
			this._formToDisplayForm = Hashtable.Synchronized(new Hashtable());

			this._currentDisplayedFormsStatic = true;
			this._running = true;

			// start the display
			this._threadLock = new object();
			this._thread = new Thread(new ThreadStart(threadStart));
			this._thread.Name = "syneRia.NotifyPopup.DisplayHandlerThread";
			this._thread.Start();
		}

		/// <summary>
		/// Immediately hides all forms and returns them. The program continues non-blocking without waiting for all forms to actually close. Because of this you shall wait for the application to quit before disposing this application or the windows to avoid ObjectDisposedExplosions
		/// </summary>
		public PopupForm[] Close()
		{
			// Clearing the flag first lets the display thread leave its loop once the list of
			// displayed forms is empty; the pulse wakes it from its idle wait so it notices at
			// once.
			this._running = false;
			Monitor.Enter(this._threadLock);
			Monitor.Pulse(this._threadLock);
			Monitor.Exit(this._threadLock);
			
			ArrayList list = new ArrayList();
			// A copy, because popups that close meanwhile remove themselves from the list.
			ArrayList shownForms;
			lock(_displayForms)
			{
				shownForms = (ArrayList) _displayForms.Clone();
			}
			foreach (DisplayForm df in shownForms)
			{
				// Forms are hidden, not closed, so the caller can hand them to another handler
				// together with their display time.
				df.Form.Invoke(new MethodInvoker(df.Form.Hide));
				list.Add(new PopupForm(df.Form, df.DisplayTime));
			}
			lock(_displayFormsToBeShown)
			{
				foreach (DisplayForm df in _displayFormsToBeShown)
				{
					list.Add(new PopupForm(df.Form, df.DisplayTime));
				}
			}
			// Both lists are cleared after they are copied, so the display thread sees a count of
			// zero and ends its loop.
			lock(_displayForms)
			{
				_displayForms.Clear();
			}
			lock(_displayFormsToBeShown)
			{
				_displayFormsToBeShown.Clear();
			}

			return (PopupForm[]) list.ToArray(typeof(PopupForm));
		}

		/// <summary>
		/// Add a onscreen display form to the list of forms to be added and displayed
		/// </summary>
		/// <param name="form">The popup form that shall be added</param>
		public void AddForm(PopupForm form)
		{
			// The form starts right aligned and just below the screen bounds, so it slides up into
			// view from outside the screen.
			form.Form.Left = this._screen.WorkingArea.Right - form.Form.Width;
			form.Form.Top = this._screen.Bounds.Bottom;

			form.Form.TopMost = true;
			form.Form.Closed += new EventHandler(this.form_Closed);

			// The target bottom starts at the working area bottom; the other displayed forms are
			// shifted up by this form's height only when it is taken from the queue.
			DisplayForm df = new DisplayForm(form.Form, form.DisplayTimeout, this._screen.WorkingArea.Bottom);

			lock(this._displayFormsToBeShown)
			{
				this._displayFormsToBeShown.Add(df);
			}
			lock (this._formToDisplayForm)
			{
				// Hashtable.Add throws on a duplicate key, so the same form cannot be added twice
				// while it is still tracked.
				this._formToDisplayForm.Add(form.Form, df);
			}
			// The pulse wakes the display thread out of its idle wait of up to 500 ms, so a new
			// popup is not left waiting for the next tick.
			Monitor.Enter(this._threadLock);
			Monitor.Pulse(this._threadLock);
			Monitor.Exit(this._threadLock);
		}

		private void refreshScreen()
		{
			Screen[] sc = Screen.AllScreens;

			// An index outside the current screen list, including -1, falls back to the primary
			// screen, so unplugging a monitor does not break the handler.
			if(_screenIndex >= 0 && _screenIndex < sc.Length)
				this._screen = sc[_screenIndex];
			else
				this._screen = Screen.PrimaryScreen;
		}

		/// <summary>
		/// Main loop for the thread
		/// </summary>
		private void threadStart()
		{
			// as long the application calls Close on this thread.  This occurs when the application shuts down the whole framework.  When this method exits the application will quit
			while (this._running || this._displayForms.Count > 0)
			{
				// if all forms are static and we have forms in the queue that shall be displayed, we check which form we schedule for showing
				if(this._currentDisplayedFormsStatic && _displayFormsToBeShown.Count > 0)
				{
					// A new form is taken from the queue only while nothing moves, so two slide-in
					// animations never overlap.
					DisplayForm df;
					lock(_displayFormsToBeShown)
					{
						// show the oldest form first
						df = (DisplayForm) _displayFormsToBeShown[0];
						_displayFormsToBeShown.RemoveAt(0);
						
						// The timeout counts from the moment the form leaves the queue, not from
						// AddForm, so queued popups keep their full display time.
						df.StartedDisplayTime = DateTime.Now;
					}

					// the bottom must be relative to the bottom in all other forms
					lock (this._displayForms)
					{
						foreach (DisplayForm fr in this._displayForms)
						{
							// they all build on top of its parents
							fr.TargetBottom -= df.Form.Height;
						}
					}
					
					// The screen list is read again before each show, so a changed monitor setup
					// is picked up; forms already shown keep their position.
					refreshScreen();

					// The form may have been disposed while it sat in the queue (Invoke then throws);
					// it is then skipped: it goes into the displayed list only to be taken out again
					// as if it had closed, so the forms above move back down.
					bool disposed = false;
					try
					{
						df.Form.Invoke(new MethodInvoker(df.Form.Show));
					}
					catch (InvalidOperationException)
					{
						disposed = true;
					}
						
					lock (this._displayForms)
					{
						this._displayForms.Add(df);
					}
					if (disposed)
						form_Closed(df.Form, EventArgs.Empty);

					// the states of the displayed forms changed and we need to iterate through it to move the forms
					this._currentDisplayedFormsStatic = false;
				}// else don't schedule a new form because we are currently animating the old ones


				// check which forms shall be closed.  Populate the closingForms arraylist with the forms that shall be closed
				ArrayList closingForms = new ArrayList();

				// The closing forms are gathered under the lock and closed after it, because Close
				// raises form_Closed, which takes the same lock.
				lock(this._displayForms)
				{
                    DateTime now = DateTime.Now;
					foreach (DisplayForm df in this._displayForms)
					{
						// Once Close has been called, every remaining form is closed in the next
						// pass regardless of its timeout.
						if (!_running || df.IsOutOfTime(now))
						{
							closingForms.Add(df.Form);
						}
					}
				}

				// close all forms that have closed. The Closed event handler will remove the forms from the displayForms list
				foreach (Form f in closingForms)
				{
					f.Invoke(new MethodInvoker(f.Close));
				}

				if(!this._currentDisplayedFormsStatic)
				{
					bool stationary = true;

					// for each form, change the top so that they animate upwards
					lock(this._displayForms)
					{
						// if we have two forms, move the upper form two upwards or downwards to show that we don't show a new form and attach it
						if (this._displayForms.Count > 1 && ((DisplayForm) this._displayForms[this._displayForms.Count-1]).Form.Top != ((DisplayForm) this._displayForms[this._displayForms.Count-2]).Form.Bottom)
						{
							DisplayForm topForm = (DisplayForm) this._displayForms[this._displayForms.Count-1];
							DisplayForm bottomForm = (DisplayForm) this._displayForms[this._displayForms.Count-2];
							int diffTarget = topForm.Form.Top - bottomForm.Form.Bottom;
							// Example with 20 px up and 40 px down steps: a gap of 75 px takes 3
							// steps of 20 px and then snaps the last 15 px.
							if (diffTarget > movementUpPerInteration)
								topForm.Form.BeginInvoke(new DelegateChangeTop(changeTop), new object[] {topForm.Form, topForm.Form.Top - movementUpPerInteration});
							else if (diffTarget < -1 * movementDownPerInteration)
								topForm.Form.BeginInvoke(new DelegateChangeTop(changeTop), new object[] {topForm.Form, topForm.Form.Top + movementDownPerInteration});
							else
								topForm.Form.BeginInvoke(new DelegateChangeTop(changeTop), new object[] {topForm.Form, bottomForm.Form.Bottom});

							// there is still an object that has to be moved
							stationary = false;
						}
						else
							foreach (DisplayForm df in this._displayForms)
							{
								// find out if the form has to be moved upwards or downwards
								if (!df.IsStatic())
								{ 
                                    // if yes
									int diff = df.Form.Bottom-df.TargetBottom;
									// Diff is positive while the form sits below its target. Moves
									// are capped at 20 px up or 40 px down per tick; a smaller
									// remainder snaps straight to the target.
									if (diff > movementUpPerInteration)
									{
										df.Form.BeginInvoke(new DelegateChangeTop(changeTop), new object[] {df.Form, df.Form.Top - movementUpPerInteration});
										stationary = false;
									}
									else if (diff < -1 * movementDownPerInteration)
									{
										df.Form.BeginInvoke(new DelegateChangeTop(changeTop), new object[] {df.Form, df.Form.Top + movementDownPerInteration});
										stationary = false;
									}
									else
										df.Form.BeginInvoke(new DelegateChangeTop(changeTop), new object[] {df.Form, df.TargetBottom - df.Form.Height});
								}
							}

						// if all forms are marked as stationary, we can sleep with a bigger refresh rate, thus preventing the cpu from running when nothing's happening.
						// It is set under the lock, so it does not undo the restart by a form_Closed that moved forms meanwhile.
						this._currentDisplayedFormsStatic = stationary;
					}
				}


				// The wait uses 500 ms when idle and 40 ms while animating (about 25 frames per
				// second); a Pulse from AddForm, Close or form_Closed ends the wait early.
				lock (this._threadLock)
				{
					if (this._currentDisplayedFormsStatic) 
						Monitor.Wait(this._threadLock, threadRefreshRateIdle);
					else 
						Monitor.Wait(this._threadLock, threadRefreshRateMoving);
				}
			}
		}

		/// <summary>
		/// Each popup belongs to the thread that runs it, so it is shown, moved, hidden and closed
		/// through the form's Invoke. Moves use BeginInvoke with the absolute top, because the
		/// popup's thread may be waiting in form_Closed for the list lock the mover holds.
		/// </summary>
		private delegate void DelegateChangeTop(Form form, int top);

		private void changeTop(Form form, int top)
		{
			form.Top = top;
		}

		/// <summary>
		/// Removes a closed form from the handling lists and lets the forms above it move down
		/// </summary>
		private void form_Closed(object sender, EventArgs e)
		{
			// The handler can run on the popup's own UI thread, while the display thread reads the
			// same lists, hence the locks below.
			DisplayForm df = (DisplayForm) this._formToDisplayForm[sender];
			if (df != null)
			{
				bool removed = false;
				bool formsMoved = false;

				lock (this._displayForms)
				{
					int index = this._displayForms.IndexOf(df);
					if (index != -1)
					{
						// the forms that were shown before this one lie above it and move down
						for (int i = index - 1; i >= 0; i--)
						{
							((DisplayForm) this._displayForms[i]).TargetBottom += df.Form.Height;
							formsMoved = true;
						}
						this._displayForms.RemoveAt(index);
						removed = true;
					}
				}
				lock (this._displayFormsToBeShown)
				{
					// A form closed before it was shown is only taken out of the queue, so the
					// layout of the stack is unchanged.
					if (!removed && this._displayFormsToBeShown.Contains(df))
					{
						this._displayFormsToBeShown.Remove(df);
						removed = true;
					}
				}
				lock (this._formToDisplayForm)
				{
					this._formToDisplayForm.Remove(sender);
				}

				// start the animation again
				if (formsMoved)
				{
					this._currentDisplayedFormsStatic = false;
					Monitor.Enter(this._threadLock);
					Monitor.Pulse(this._threadLock);
					Monitor.Exit(this._threadLock);
				}
			}
		}

		/// <summary>
		/// A displayed form together with the bottom it shall have and the time it is displayed
		/// </summary>
		private class DisplayForm
		{
			/// <summary>The form that is displayed</summary>
			private Form _form;
			public Form Form
			{
				get
				{
					return _form;
				}
			}
			public DisplayForm(Form form, TimeSpan displayTime, int targetBottom) : this(form, displayTime, targetBottom, DateTime.Now) {}
			public DisplayForm(Form form, TimeSpan displayTime, int targetBottom, DateTime startedDisplayTime)
			{
				this._form = form;
				this._displayTime = displayTime;
				this._targetBottom = targetBottom;
				this._startedDisplayTime = startedDisplayTime;
			}

			/// <summary>The bottom that the form shall have</summary>
			private int _targetBottom;
			public int TargetBottom
			{
				get
				{
					return _targetBottom;
				}
				set
				{
					_targetBottom = value;
				}
			}

			private TimeSpan _displayTime;
			public TimeSpan DisplayTime
			{
				get
				{
					return _displayTime;
				}
			}

			private DateTime _startedDisplayTime;
			public DateTime StartedDisplayTime
			{
				get
				{
					return _startedDisplayTime;
				}
				set
				{
					_startedDisplayTime = value;
				}
			}

			/// <summary>
			/// Indicates whether this DisplayForm is in its static state (the Bottom value of its form is where we want it to be)
			/// </summary>
			public bool IsStatic()
			{
				// Static means the form's actual bottom equals its target; the animation loop
				// moves every form that is not static.
				return (this._form.Bottom == this._targetBottom);
			}

			public bool IsOutOfTime(DateTime time)
			{
				// Example: started at 10:00:00 with a 7 s display time, the form is out of time
				// only after 10:00:07, because the check is strict. A display time of 0 never
				// runs out: the form stays until it is clicked away.
				return (_displayTime.Ticks != 0 && _startedDisplayTime.AddTicks(_displayTime.Ticks) < time);
			}
		}



		/// <summary>
		/// PopupForm pairs a form with its timeout, so forms can be passed into AddForm and handed
		/// back from Close.
		/// </summary>
		public struct PopupForm
		{
			public Form Form;
			public TimeSpan DisplayTimeout;
			public PopupForm(Form form, TimeSpan displayTimeout)
			{
				this.Form = form;
				this.DisplayTimeout = displayTimeout;
			}

		}
	}
}
