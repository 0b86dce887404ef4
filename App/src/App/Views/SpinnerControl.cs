/*
 * Shows an animated spinner built from 18 bars fanned in 20-degree steps with rising opacity. A
 * dispatcher timer, running on the control's own dispatcher, turns the whole drawing 20 degrees
 * every tenth of a second, so one full turn takes 18 ticks, 1.8 seconds. Each tick also raises the
 * completed event, so handlers run ten times a second while the spinner runs. StartSpinner and
 * StopSpinner switch the timer on and off.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace App.Views
{
	internal sealed partial class SpinnerControl : UserControl
	{
		private readonly System.Windows.Threading.DispatcherTimer _timer;

		private EventHandler _completed;

		public SpinnerControl()
		{
			InitializeComponent();
			_timer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Normal, base.Dispatcher)
			{
				Interval = TimeSpan.FromSeconds(0.1)
			};
			_timer.Tick += delegate
			{
				// Twenty degrees matches the gap between bars, so each tick moves every bar onto
				// its neighbour's position.
				SpinnerRotation.Angle += 20.0;
				if (_completed != null)
				{
					_completed(this, EventArgs.Empty);
				}
			};
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			int index = 0;
			while (true)
			{
				// Eighteen bars at 20 degrees each cover 0 to 340 degrees, one full circle.
				if (index < 18)
				{
					Rectangle rectangle = new Rectangle
					{
						Width = 4.0,
						Height = 20.0
					};
					Canvas.SetLeft(rectangle, 48.0);
					Canvas.SetTop(rectangle, 70.0);
					System.Windows.Media.Color steelBlue = System.Windows.Media.Colors.SteelBlue;
					// Alpha runs from 0 for the first bar to 170 for the last, which stays within
					// the byte range the checked cast requires.
					steelBlue.A = checked((byte)(index * 10));
					rectangle.Fill = new SolidColorBrush(steelBlue);
					RotateTransform rotateTransform = new RotateTransform(checked(index * 20.0))
					{
						CenterX = 2.0,
						CenterY = -20.0
					};
					// Frozen because the transform is never changed after it is set.
					rotateTransform.Freeze();
					rectangle.RenderTransform = rotateTransform;
					SpinnerCanvas.Children.Add(rectangle);
				}
				else
				{
					break;
				}
				index++;
			}
		}

		public void StopSpinner()
		{
			_timer.Stop();
			_timer.IsEnabled = false;
		}

		public void StartSpinner()
		{
			_timer.IsEnabled = true;
			_timer.Start();
		}

		/// <summary>
		/// Lock-free add that retries whenever another thread replaced the handler list between the
		/// read and the exchange.
		/// </summary>
		public void AddCompletedHandler(EventHandler handler)
		{
			EventHandler eventHandler = _completed;
			EventHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, handler);
				eventHandler = Interlocked.CompareExchange(ref _completed, value, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}

		public void RemoveCompletedHandler(EventHandler handler)
		{
			EventHandler eventHandler = _completed;
			EventHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, handler);
				eventHandler = Interlocked.CompareExchange(ref _completed, value, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}
	}
}
