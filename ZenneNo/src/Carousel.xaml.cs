/*
 * Shows a looping image slideshow built from three stacked Image elements. The current picture
 * sits at zero margin, and the two side elements wait one control width to the left and to the
 * right. A move loads the target picture into a side element, slides both elements by animating
 * their margins, then snaps every margin back and puts the target into the centre element. A
 * navigation timer advances every six seconds. Button clicks within a quarter second of each other
 * only move a pending index, which the click timer later reaches in one slide.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace ZenneNo
{
	public partial class Carousel : UserControl
	{
		/// <summary>
		/// Called with the new index on every DisplayValue assignment, even when the value does not
		/// change, such as ResetTabs setting it to 0.
		/// </summary>
		public Action<int> OnDisplayValueChanged;

		public static readonly DependencyProperty TabImagesProperty = DependencyProperty.Register(
			"TabImages", typeof(List<CarouselTabItem>), typeof(Carousel),
			new PropertyMetadata(OnTabImagesChanged)
		);

		public int DisplayValue
		{
			get { return m_DisplayValue; }
			set
			{
				m_DisplayValue = value;
				OnDisplayValueChanged?.Invoke(m_DisplayValue);
			}
		}

		public List<BitmapImage> Images
		{
			get { return m_Images; }
			set
			{
				m_Images = value;
				ResetTabs();
			}
		}

		public List<CarouselTabItem> TabImages
		{
			get { return (List<CarouselTabItem>)GetValue(TabImagesProperty); }
			set { SetValue(TabImagesProperty, value); }
		}

		private static void OnTabImagesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { }

		/// <summary>
		/// Rest positions for the three elements. The 980 offsets apply only until the first
		/// SizeChanged, when ResizeMargins replaces them with the control's actual width.
		/// </summary>
		private Thickness m_PreviousImageMargin = new Thickness(-980, 0, 980, 0);
		private Thickness m_CurrentImageMargin = new Thickness(0);
		private Thickness m_NextImageMargin = new Thickness(980, 0, -980, 0);

		private List<BitmapImage> m_Images = new List<BitmapImage>();
		private int m_DisplayValue;

		private DispatcherTimer m_NavigationTimer;
		/// <summary>
		/// Seconds between automatic advances.
		/// </summary>
		private float m_MaxAutoNavigationDelay = 6.0f;
		/// <summary>
		/// True while TransitionImages runs. Auto-advance, first-click navigation and the click
		/// timer all check it, so slides do not overlap.
		/// </summary>
		private bool m_IsTransitioning;

		private DispatcherTimer m_ClickTimer;
		private float m_MaxClickRepeatDelay = 0.25f;
		/// <summary>
		/// Pending target index during a click burst. It is also the index that UpdateTabs
		/// highlights.
		/// </summary>
		private int m_ClickRepeatIndex;
		/// <summary>
		/// Set by the first click of a burst so that later clicks only move the pending index. The
		/// click timer clears it.
		/// </summary>
		private bool m_CheckForClickRepeat;

		private Stretch m_ImagesStretchMode = Stretch.UniformToFill;

		public Carousel()
		{
			InitializeComponent();

			TabImages = new List<CarouselTabItem>();

			SizeChanged += ResizeMargins;

			m_NavigationTimer = new DispatcherTimer();
			m_NavigationTimer.Interval = TimeSpan.FromSeconds(m_MaxAutoNavigationDelay);
			m_NavigationTimer.Tick += NavigationTimerIntervalHandler;

			m_ClickTimer = new DispatcherTimer();
			m_ClickTimer.Interval = TimeSpan.FromSeconds(m_MaxClickRepeatDelay);
			m_ClickTimer.Tick += ClickTimerIntervalHandler;

			ChangeStretchMode(m_ImagesStretchMode);

			// The running timers hold the carousel, so they stop when its window closes
			Loaded += (sender, e) => Window.GetWindow(this).Closed += OnWindowClosed;
		}

		private void OnWindowClosed(object sender, EventArgs e)
		{
			SizeChanged -= ResizeMargins;

			m_NavigationTimer.Tick -= NavigationTimerIntervalHandler;
			m_ClickTimer.Tick -= ClickTimerIntervalHandler;

			m_NavigationTimer.Stop();
			m_ClickTimer.Stop();
		}

		public void ChangeStretchMode(Stretch stretch)
		{
			PreviousImage.Stretch = stretch;
			CurrentImage.Stretch = stretch;
			NextImage.Stretch = stretch;
		}

		/// <summary>
		/// Rebuilds one tab per image with the first tab marked current, and rewinds to image 0.
		/// With one image only the centre source is set. With none, no source changes and
		/// UpdateDisplay hides the images.
		/// </summary>
		public void ResetTabs()
		{
			TabImages.Clear();

			List<CarouselTabItem> tabItems = new List<CarouselTabItem>();
			for (int i = 0; i < Images.Count; i++)
			{
				CarouselTabItem tabItem = new CarouselTabItem()
				{
					IsCurrentTab = tabItems.Count == 0
				};

				tabItems.Add(tabItem);
			}

			TabImages = tabItems;

			DisplayValue = 0;

			if (Images.Count > 0)
			{
				CurrentImage.Source = Images[DisplayValue];

				if (Images.Count > 1)
				{
					// Preloads the wrapped neighbours of image 0: with 4 images, previous is index
					// 3 and next is index 1.
					PreviousImage.Source = Images[Images.Count - 1];
					NextImage.Source = Images[1];
				}
			}
		}

		/// <summary>
		/// Setting Images runs ResetTabs. Buttons and auto-advance are enabled only for two or more
		/// pictures.
		/// </summary>
		public void Initialise(List<BitmapImage> images)
		{
			Images = images;

			if (images.Count > 1)
			{
				PreviousButton.Visibility = Visibility.Visible;
				NextButton.Visibility = Visibility.Visible;

				// Stop then Start restarts the six-second count, so a re-initialise gets a full
				// interval.
				m_NavigationTimer.Stop();
				m_NavigationTimer.Start();
			}
			else
			{
				PreviousButton.Visibility = Visibility.Hidden;
				NextButton.Visibility = Visibility.Hidden;

				m_NavigationTimer.Stop();
			}

			UpdateDisplay();
		}

		/// <summary>
		/// Wraps from index 0 to the last image, loads the target into the left element, and slides
		/// it in from the left.
		/// </summary>
		private void NavigatePrevious()
		{
			if (DisplayValue > 0)
			{
				DisplayValue--;
			}
			else
			{
				DisplayValue = Images.Count - 1;
			}

			PreviousImage.Source = Images[DisplayValue];

			Navigate(next: false);
		}

		/// <summary>
		/// Wraps from the last index to 0 (with 3 images, 2 becomes 0), then slides the target in
		/// from the right.
		/// </summary>
		private void NavigateNext()
		{
			if (DisplayValue < Images.Count - 1)
			{
				DisplayValue++;
			}
			else
			{
				DisplayValue = 0;
			}

			NextImage.Source = Images[DisplayValue];

			Navigate(next: true);
		}

		/// <summary>
		/// After the slide the margins are back at rest, so the target shown in the side element
		/// must be moved into the centre element.
		/// </summary>
		private async void Navigate(bool next)
		{
			await TransitionImages(next);

			UpdateDisplay();
		}

		/// <summary>
		/// The first click slides at once. Each later click within the 0.25 s window steps the
		/// pending index with wrap-around and restarts the click timer, whose tick then jumps
		/// there. The tabs follow the pending index immediately.
		/// </summary>
		private void PreviousButton_Clicked(object sender, RoutedEventArgs e)
		{
			ResetAutoNavigationTimer();
			m_ClickTimer.Stop();

			// Allow navigation on first click.
			if (!m_CheckForClickRepeat && !m_IsTransitioning)
			{
				NavigatePrevious();

				m_ClickRepeatIndex = m_DisplayValue;
				m_CheckForClickRepeat = true; // Lock checks until the next timer tick.
			}
			// Allow navigating to another position after first click.
			else if (m_ClickRepeatIndex > 0)
			{
				m_ClickRepeatIndex--;
			}
			else
			{
				m_ClickRepeatIndex = Images.Count - 1;
			}
			
			m_ClickTimer.Start();

			UpdateTabs();
		}

		/// <summary>
		/// Mirror of PreviousButton_Clicked, stepping forward. With 5 images at index 3, the first
		/// click slides to 4, and a quick second click wraps the pending index to 0.
		/// </summary>
		private void NextButton_Clicked(object sender, RoutedEventArgs e)
		{
			ResetAutoNavigationTimer();
			m_ClickTimer.Stop();

			// Allow navigation on first click.
			if (!m_CheckForClickRepeat && !m_IsTransitioning)
			{
				NavigateNext();

				m_ClickRepeatIndex = m_DisplayValue;
				m_CheckForClickRepeat = true; // Lock checks until the next timer tick.
			}
			// Allow navigating to another position after first click.
			else if (m_ClickRepeatIndex < Images.Count - 1)
			{
				m_ClickRepeatIndex++;
			}
			else
			{
				m_ClickRepeatIndex = 0;
			}

			m_ClickTimer.Start();

			UpdateTabs();
		}

		private void ResetAutoNavigationTimer()
		{
			m_NavigationTimer.Stop();
			m_NavigationTimer.Start();
		}

		/// <summary>
		/// Syncing the pending index to the new picture keeps the highlighted tab, and any later
		/// click steps, relative to what is shown.
		/// </summary>
		private void NavigationTimerIntervalHandler(object sender, EventArgs e)
		{
			if (!m_IsTransitioning)
			{
				NavigateNext();

				m_ClickRepeatIndex = DisplayValue;
				UpdateTabs();
			}
		}

		private void ClickTimerIntervalHandler(object sender, EventArgs e)
		{
			// A slide still running takes the pending target at a later tick
			if (m_IsTransitioning)
				return;

			m_CheckForClickRepeat = false;
			m_ClickTimer.Stop();

			// Direction comes from comparing indices, not from the button pressed. For example,
			// display 2 with pending 0 after next-clicks wrapped past the end slides backwards to
			// 0 in one move. Equal indices need no slide.
			if (m_ClickRepeatIndex < DisplayValue)
			{
				DisplayValue = m_ClickRepeatIndex;
				PreviousImage.Source = Images[DisplayValue];

				Navigate(next: false);
			}
			else if (m_ClickRepeatIndex > DisplayValue)
			{
				DisplayValue = m_ClickRepeatIndex;
				NextImage.Source = Images[DisplayValue];

				Navigate(next: true);
			}
		}

		/// <summary>
		/// Marks only the pending index as current. Assigning a new list instead of the same
		/// instance lets the TabImages dependency property register a change; the tab objects
		/// themselves are shared.
		/// </summary>
		private void UpdateTabs()
		{
			List<CarouselTabItem> tabItems = new List<CarouselTabItem>();
			tabItems.AddRange(TabImages);

			foreach (CarouselTabItem tabItem in tabItems)
			{
				tabItem.IsCurrentTab = false;
			}

			if (tabItems.Count > 0)
			{
				tabItems[m_ClickRepeatIndex].IsCurrentTab = true;
			}

			TabImages = tabItems;
		}

		private void UpdateDisplay()
		{
			TabsView.Visibility = (Images.Count > 1) ? Visibility.Visible : Visibility.Hidden;

			if (Images.Count == 0)
			{
				PreviousImage.Visibility = Visibility.Hidden;
				CurrentImage.Visibility = Visibility.Hidden;
				NextImage.Visibility = Visibility.Hidden;
			}
			else
			{
				PreviousImage.Visibility = Visibility.Visible;
				CurrentImage.Visibility = Visibility.Visible;
				NextImage.Visibility = Visibility.Visible;
				CurrentImage.Source = Images[DisplayValue];
			}
		}

		/// <summary>
		/// At width 800 the previous image rests at Left -800 and Right 800, one full width to the
		/// left.
		/// </summary>
		private void ResizeMargins(object sender, SizeChangedEventArgs e)
		{
			double imagesWidth = ActualWidth;

			m_PreviousImageMargin = new Thickness(-imagesWidth, 0, imagesWidth, 0);
			m_NextImageMargin = new Thickness(imagesWidth, 0, -imagesWidth, 0);

			PreviousImage.Margin = m_PreviousImageMargin;
			CurrentImage.Margin = new Thickness(0);
			NextImage.Margin = m_NextImageMargin;
		}

		/// <summary>
		/// Steps t by 0.04 up to 1, about 25 steps, with a Task.Delay after each step that yields
		/// to the dispatcher. Auto-advance is stopped so its interval counts from the end of the
		/// slide.
		/// </summary>
		private async Task TransitionImages(bool next = true)
		{
			if (m_NavigationTimer != null)
			{
				m_IsTransitioning = true;

				m_NavigationTimer.Stop();

				float timeInterval = 0.04f;
				float timePassed = 0;

				while (timePassed < 1)
				{
					timePassed += timeInterval;
					
					if (next)
					{
						// Forward: the centre element slides left out of view while the right
						// element slides into the centre.
						CurrentImage.Margin = LerpMargin(m_CurrentImageMargin, m_PreviousImageMargin, timePassed);
						NextImage.Margin = LerpMargin(m_NextImageMargin, m_CurrentImageMargin, timePassed);
					}
					else
					{
						CurrentImage.Margin = LerpMargin(m_CurrentImageMargin, m_NextImageMargin, timePassed);
						PreviousImage.Margin = LerpMargin(m_PreviousImageMargin, m_CurrentImageMargin, timePassed);
					}
						
					await Task.Delay(1);
				}

				// Restores exact rest positions, which removes float drift from the stepped values
				// and returns the side elements offscreen.
				PreviousImage.Margin = m_PreviousImageMargin;
				CurrentImage.Margin = m_CurrentImageMargin;
				NextImage.Margin = m_NextImageMargin;

				m_NavigationTimer.Start();

				m_IsTransitioning = false;
			}
		}

		private Thickness LerpMargin(Thickness startMargin, Thickness targetMargin, float by)
		{
			return new Thickness
			{
				Bottom = Lerp(startMargin.Bottom, targetMargin.Bottom, by),
				Top = Lerp(startMargin.Top, targetMargin.Top, by),
				Left = Lerp(startMargin.Left, targetMargin.Left, by),
				Right = Lerp(startMargin.Right, targetMargin.Right, by)
			};
		}

		private double Lerp(double firstFloat, double secondFloat, float by)
		{
			// Linear interpolation: from 0 to -800 at by 0.25 gives -200.
			return firstFloat * (1 - by) + secondFloat * by;
		}
	}
}
