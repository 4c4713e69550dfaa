using System.Xml.Serialization;

/// <summary>
/// Base save implementation. Store data and provide controller methods.
/// </summary>
public class BaseSave<TBaseSave, TController>
where TBaseSave : BaseSave<TBaseSave, TController>, new()
where TController : BaseSave<TBaseSave, TController>.BaseController, new()
{
	public BaseSave()
	{
		// Each save instance, including one created by the XML deserializer, gets its own
		// controller tied to that instance.
		this.controller = new TController();
		this.controller.SetSave( this as TBaseSave );
	}
	
	[XmlIgnore] public TController controller { get; private set; }

    public abstract class BaseController
    {
		public BaseController()
		{
			flush = false;
		}

		/// <summary>
		/// Controllers can only set the flag. It is read and cleared through CheckFlush.
		/// </summary>
		protected bool flush
		{
			private get;
			set;
		}

		/// <summary>
		/// Checks to see if the file needs to be flushed to disk and clears the flag.
		/// </summary>
		/// <returns>True if the file needs to be flushed</returns>
		public bool CheckFlush()
		{
			if (flush)
			{
				flush = false;
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Sets the save that this controller is handling. This is called during the BaseSave.BaseSave() constructor.
		/// </summary>
		public void SetSave ( TBaseSave save )
		{
			this._save = save;
		}

        /// <summary>
        /// The save this controller is handling.
        /// </summary>
        protected TBaseSave _save;
    }
}
