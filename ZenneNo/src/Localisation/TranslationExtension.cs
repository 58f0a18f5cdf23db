/*
 * Two XAML markup extensions look up localised text by key. GetTranslationExtension returns the
 * translated string once, when the XAML loads. TranslateExtension returns a binding to a
 * TranslationData made for the key, so the target follows its Value.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace ZenneNo.Localisation
{
	public class GetTranslationExtension : MarkupExtension
	{
		string m_Key;

		public GetTranslationExtension(string key)
		{
			m_Key = key;
		}

		[ConstructorArgument("key")]
		public string Key
		{
			get { return m_Key; }
			set { m_Key = value; }
		}

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			return LocalisationManager.Instance.Translate(m_Key);
		}
	}

	public class TranslateExtension : MarkupExtension
	{
		string m_Key;

		public TranslateExtension(string key)
		{
			m_Key = key;
		}

		[ConstructorArgument("key")]
		public string Key
		{
			get { return m_Key; }
			set { m_Key = value; }
		}

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			// Create a data class and set it as the binding's source.
			var data = new TranslationData(m_Key);

			// Set up the binding.
			var binding = new Binding("Value");
			// Binding to Value on a data object for each key, rather than returning a fixed
			// string, is what lets the shown text change after load.
			binding.Source = data;

			// Return the binding object from MarkupExtension.
			return binding.ProvideValue(serviceProvider);
		}
	}
}
