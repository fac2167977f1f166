/*
 * Code-behind for a navigation bar that shows and hides a notification area, commits the address
 * text box on Return, and drops a context menu below a menu button. Prism interaction requests
 * reach SimpleNotificationRequestCommand. It writes message, image and visibility into this type's
 * dependency properties through NavigationViewControl. For a positive timeout it arms a dispatcher
 * timer whose tick hides the area again. Loading and unloading register and unregister the view
 * with ViewStateHelper.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Client.Wpf.Helpers;
using Client.Wpf.ViewModel;
using Microsoft.Expression.Interactivity.Core;
using Prism.Interactivity.InteractionRequest;

namespace Client.Wpf.View
{
	public partial class NavigationView
	{
		/// <summary>
		/// Runs on this view's Dispatcher at DataBind priority; it is only enabled by a shown
		/// notification with a positive timeout, and every new request disables it first.
		/// </summary>
		private readonly DispatcherTimer _hideNotificationTimer;

		#region Constructors

		public NavigationView()
		{
			_hideNotificationTimer =
				new DispatcherTimer(DispatcherPriority.DataBind, Dispatcher);
			_hideNotificationTimer.Tick += HideNotificationTimer_Tick;

			// Assigned before InitializeComponent because this get-only property raises no change
			// notification, so any binding to it in the markup needs the value already present.
			SimpleNotificationRequestCommand =
				new ActionCommand(o => SimpleNotificationRequestCommand_Action(o as InteractionRequestedEventArgs));

			InitializeComponent();

			// The named elements exist only after InitializeComponent, so these defaults must
			// follow it.
			CopyLinkButton.Visibility = Visibility.Visible;
			ActivationCodeButton.Visibility = Visibility.Visible;
			AddressTextBox.Visibility = Visibility.Visible;
			SecondScreenButton.Visibility = Visibility.Collapsed;
			OpenFileMenuItem.Visibility = Visibility.Visible;
			SettingsMenuItem.Visibility = Visibility.Visible;
			ShowCollectionButton.Visibility = Visibility.Visible;
			AboutMenuItem.Visibility = Visibility.Visible;

			// Every item of the menu must be a MenuItem, since Cast throws InvalidCastException on
			// any other item type; the button is collapsed when no item is visible.
			var anyItemAvailable =
				MenuButton
				.ContextMenu
				.Items
				.Cast<MenuItem>()
				.Where(item => item.Visibility == Visibility.Visible)
				.Any();
			MenuButton.Visibility = anyItemAvailable ? Visibility.Visible : Visibility.Collapsed;
		}

		#endregion Constructors

		public static readonly DependencyProperty NotificationAreaVisibleProperty =
			DependencyProperty.Register("NotificationAreaVisible", typeof (bool), typeof (NavigationView),
				new PropertyMetadata(false));

		public static readonly DependencyProperty NotificationAreaImageSourceProperty =
			DependencyProperty.Register("NotificationAreaImageSource", typeof (Uri), typeof (NavigationView),
				new PropertyMetadata(null));

		public static readonly DependencyProperty NotificationAreaMessageProperty =
			DependencyProperty.Register("NotificationAreaMessage", typeof (string), typeof (NavigationView),
				new PropertyMetadata(null));

		public static readonly DependencyProperty NotificationAreaImageVisibleProperty =
			DependencyProperty.Register("NotificationAreaImageVisible", typeof (bool), typeof (NavigationView),
				new PropertyMetadata(false));

		public ICommand SimpleNotificationRequestCommand { get; }

		public bool NotificationAreaVisible
		{
			get { return (bool)GetValue(NotificationAreaVisibleProperty); }
			set { SetValue(NotificationAreaVisibleProperty, value); }
		}

		public Uri NotificationAreaImageSource
		{
			get { return (Uri)GetValue(NotificationAreaImageSourceProperty); }
			set { SetValue(NotificationAreaImageSourceProperty, value); }
		}

		public string NotificationAreaMessage
		{
			get { return (string)GetValue(NotificationAreaMessageProperty); }
			set { SetValue(NotificationAreaMessageProperty, value); }
		}

		public bool NotificationAreaImageVisible
		{
			get { return (bool)GetValue(NotificationAreaImageVisibleProperty); }
			set { SetValue(NotificationAreaImageVisibleProperty, value); }
		}

		#region Notification

		private void ShowNotificationMessage(string text, Uri imageUri)
		{
			NavigationViewControl.NotificationAreaMessage = text;
			NavigationViewControl.NotificationAreaImageSource = imageUri;
			// The image is shown only when a URI was given.
			NavigationViewControl.NotificationAreaImageVisible = imageUri != null;
			NavigationViewControl.NotificationAreaVisible = true;
		}

		private void HideNotificationMessage()
		{
			NavigationViewControl.NotificationAreaVisible = false;
		}

		private void SimpleNotificationRequestCommand_Action(InteractionRequestedEventArgs e)
		{
			// Throws InvalidOperationException off the view's dispatcher thread, since the timer
			// and dependency properties below belong to it.
			Dispatcher.VerifyAccess();

			// Stops a pending hide so an earlier timeout cannot hide this newer notification
			// early.
			_hideNotificationTimer.IsEnabled = false;

			ISimpleUserNotification notification = e.Context as ISimpleUserNotification;
			if (notification == null)
			{
				throw new ArgumentException("The InteractionRequestedEventArgs.Context must be setted as ISimpleUserNotification.");
			}

			if (notification.Show)
			{
				ShowNotificationMessage(notification.Title, notification.ImageUri);
			}
			else
			{
				HideNotificationMessage();
			}

			// The callback runs after the area is updated but before the hide timer is armed.
			if (e.Callback != null)
			{
				e.Callback();
			}

			// With Timeout 3000 the message is hidden after 3 seconds; with 0 or a negative value
			// it stays until a later request hides it.
			if (notification.Show && notification.Timeout > 0 && notification.Timeout != -1)
			{
				_hideNotificationTimer.Interval = TimeSpan.FromMilliseconds(notification.Timeout);
				_hideNotificationTimer.IsEnabled = true;
			}
		}

		private void HideNotificationTimer_Tick(object sender, EventArgs e)
		{
			HideNotificationMessage();
		}

		#endregion Notification

		/// <summary>
		/// On Return the text binding is pushed to its source at once, then keyboard focus is
		/// cleared.
		/// </summary>
		private void UrlTextBox_OnKeyDown(object sender, KeyEventArgs e)
		{
			TextBox textBox = sender as TextBox;
			if (textBox != null && e.Key == Key.Return)
			{
				var expression = textBox.GetBindingExpression(TextBox.TextProperty);
				if (expression != null)
				{
					expression.UpdateSource();
				}
				Keyboard.ClearFocus();
			}
		}

		/// <summary>
		/// The menu is enabled and placed below the button, but opened only when at least one item
		/// is visible.
		/// </summary>
		private void MenuButton_OnClick(object sender, RoutedEventArgs e)
		{
			var button = (Button)sender;
			button.ContextMenu.IsEnabled = true;
			button.ContextMenu.PlacementTarget = button;
			button.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
			var anyItemAvailable =
				button
				.ContextMenu
				.Items
				.Cast<MenuItem>()
				.Where(item => item.Visibility == Visibility.Visible)
				.Any();
			if (anyItemAvailable)
				button.ContextMenu.IsOpen = true;
		}

		private void MenuItem_OnClick(object sender, RoutedEventArgs e) => ContextMenu.IsOpen = false;

		private void NavigationView_OnLoaded(object sender, RoutedEventArgs e)
		{
			// Paired with the Unloaded handler so each registration is removed when the view
			// leaves the tree.
			ViewStateHelper.Instance.Register(this);
		}

		private void NavigationView_OnUnloaded(object sender, RoutedEventArgs e)
		{
			ViewStateHelper.Instance.Unregister(this);
		}
	}
}
