/*
 * Modal progress window that shows while work runs on another scheduler. Each track overload
 * creates the window, starts the work from the Loaded event, blocks in ShowDialog, and rethrows
 * anything the work threw once the dialog closes. Progress, caption and closing are posted to the
 * UI scheduler captured when track is called, so the work may call them from any thread. In the
 * progress_t overload the work closes the dialog itself through done; the older overload closes it
 * when the work returns.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Threading;

namespace CALTADEX
{
	namespace UIKit
	{
		/// <summary>
		/// Interaction logic for ModalProgressDisplay.xaml
		/// </summary>
		public partial class ModalProgressDisplay : Window, IProgressDisplay
		{
			/// <summary>
			/// Callbacks handed to the work; each one posts its action to the UI thread instead of
			/// running it at once.
			/// </summary>
			public struct progress_t
			{
				public Action<double> setProgress { get; set; }
				public Action<double> addProgress { get; set; }
				public Action<Action> done { get; set; }

				public Action<string> setCaption { get; set; }

				public Action<Action> onui { get; set; }
			}

			/// <summary>
			/// use a coordinatedtask track() method
			/// handle dispatching to a different scheduler here
			/// </summary>
			[Obsolete]
			public static void track(Action<IProgressDisplay, Action<Action>> doWork, TaskScheduler workScheduler = null)
			{
				var wnd = new ModalProgressDisplay();
				// track must be called on the UI thread, because this scheduler comes from the
				// current synchronization context.
				var uischeduler = TaskScheduler.FromCurrentSynchronizationContext();
				if(workScheduler == null)
				{
					workScheduler = TaskScheduler.Default;
				}

				Action<Action> onui = (fn) => { Task.Factory.StartNew(fn, CancellationToken.None, TaskCreationOptions.None, uischeduler); };

				// This overload closes the dialog itself once doWork returns or throws; what it threw
				// is thrown again here once the dialog has closed.
				Exception failure = null;
				wnd.Loaded += (_, __) => { Task.Factory.StartNew(() => { try { doWork(wnd, onui); } catch (Exception x) { failure = x; } onui(() => { wnd.DialogResult = true; }); }, CancellationToken.None, TaskCreationOptions.None, workScheduler); };

				wnd.ShowDialog();
				if (failure != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
			}

			public static void track(Action<progress_t> doWork, TaskScheduler workScheduler = null)
            {
                var wnd = new ModalProgressDisplay();
                var uischeduler = TaskScheduler.FromCurrentSynchronizationContext();

				var prog = 
					new progress_t
					{ 
						done = (fn) =>
						{ 
							// The dialog is told to close first, then fn runs on the UI thread in
							// the same posted task.
							Task.Factory.StartNew(() => { 
								wnd.DialogResult = true; 
								fn(); 
							}, 
							CancellationToken.None, TaskCreationOptions.None, uischeduler);  
						},
						setProgress = (p) =>
						{
							Task.Factory.StartNew(() => { wnd.setProgress(p); }, CancellationToken.None, TaskCreationOptions.None, uischeduler);
						},
						addProgress = (p) =>
						{
							Task.Factory.StartNew(() => { wnd.addProgress(p); }, CancellationToken.None, TaskCreationOptions.None, uischeduler);
						},
						setCaption = (c) =>
						{
							Task.Factory.StartNew(() => { wnd.caption = c; }, CancellationToken.None, TaskCreationOptions.None, uischeduler);
						},
						onui = (a) =>
						{
							Task.Factory.StartNew(() => { a(); }, CancellationToken.None, TaskCreationOptions.None, uischeduler);
						}
					};

                // Work starts only after Loaded, so the dialog is already showing when done sets
                // DialogResult. With no scheduler given, it runs on the thread pool. If doWork throws,
                // the dialog is closed and what it threw is thrown again here.
                Exception failure = null;
                wnd.Loaded += (_, __) => { Task.Factory.StartNew(() => { try { doWork(prog); } catch (Exception x) { failure = x; prog.onui(() => { wnd.DialogResult = true; }); } }, CancellationToken.None, TaskCreationOptions.None, workScheduler ?? TaskScheduler.Default); };

                wnd.ShowDialog();
                if (failure != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
            }

			private ModalProgressDisplay()
			{
				// Uses the constructing thread's scheduler; setProgress, addProgress and finish
				// all post to it.
				_ui = TaskScheduler.FromCurrentSynchronizationContext();
				InitializeComponent();
			}

			public void setProgress(double p)
			{
				Task.Factory.StartNew(() => { _progress.IsIndeterminate = false; _progress.Value = p; }, CancellationToken.None, TaskCreationOptions.None, _ui);
			}

			public void addProgress(double p)
			{
				// Adds to the current value. The first call to either progress method switches the
				// bar out of indeterminate mode.
				Task.Factory.StartNew(() => { _progress.IsIndeterminate = false; _progress.Value += p; }, CancellationToken.None, TaskCreationOptions.None, _ui);
			}

			public void finish(Action completion)
			{
				Task.Factory.StartNew(() => { DialogResult = true; completion(); }, CancellationToken.None, TaskCreationOptions.None, _ui);
			}

			private TaskScheduler _ui;

			/// <summary>
			/// Lets the window be moved by dragging with the left button.
			/// </summary>
			private void onDragMe(object sender, MouseButtonEventArgs e)
			{
				if (e.ChangedButton == MouseButton.Left)
					DragMove();
			}

			/// <summary>
			/// A null or empty caption collapses the text block, so it takes no space.
			/// </summary>
			public string caption { get { return _caption.Text; } set { _caption.Text = value; _caption.Visibility = value != null && value.Length > 0 ? Visibility.Visible : Visibility.Collapsed; } }
		}
	}
}
