/*
 * Lets code subscribe to LocalisationManager.LanguageChanged through the WPF weak event pattern,
 * so a subscription does not keep the listener alive. The static AddListener and RemoveListener
 * calls go to one shared manager. WeakEventManager calls StartListening when a source gets its
 * first listener and StopListening when its last listener goes. OnLanguageChanged passes each
 * raised event on to the listeners that are still alive.
 */
using System;
using System.Windows;

namespace ZenneNo.Localisation
{
	/// <summary>
	/// Attaches and detaches WeakEventListeners from the
	/// LocalisationManager.LanguageChanged event
	/// </summary>
	public class LanguageChangedEventManager : WeakEventManager
	{
		public static void AddListener(LocalisationManager source, IWeakEventListener listener)
		{
			CurrentManager.ProtectedAddListener(source, listener);
		}

		public static void RemoveListener(LocalisationManager source, IWeakEventListener listener)
		{
			CurrentManager.ProtectedRemoveListener(source, listener);
		}

		private void OnLanguageChanged(object sender, EventArgs e)
		{
			DeliverEvent(sender, e);
		}

		protected override void StartListening(object source)
		{
			((LocalisationManager)source).LanguageChanged += OnLanguageChanged;
		}

		protected override void StopListening(object source)
		{
			((LocalisationManager)source).LanguageChanged -= OnLanguageChanged;
		}

		// Get the one and only instance of this Manager class.
		private static LanguageChangedEventManager CurrentManager
		{
			get
			{
				var managerType = typeof(LanguageChangedEventManager);

				// Created and registered on first use, so every later call gets the same instance.
				var manager = (LanguageChangedEventManager)GetCurrentManager(managerType);

				if (manager == null)
				{
					manager = new LanguageChangedEventManager();
					SetCurrentManager(managerType, manager);
				}

				return manager;
			}
		}
	}
}
