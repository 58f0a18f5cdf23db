/*
 * One translation entry: a lookup key, its translated text and a right-to-left flag.
 */
namespace Edify.Localisation
{
	public class LocalisationData
	{
		/// <summary>
		/// Loading throws if a key is empty or repeats within one JSON list.
		/// </summary>
		public string key;
		public string value;
		public bool rtl;
	    
        #region Constructors
        public LocalisationData(string key, string value, bool rtl)
        {
            this.key = key;
            this.value = value;
            this.rtl = rtl;
        }

        #endregion
    }
}
