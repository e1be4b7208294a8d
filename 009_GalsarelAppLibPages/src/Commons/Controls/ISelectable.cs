namespace Galsarel.App.LibPages.Commons.Controls
{
	/// <summary>
	/// An interface that represents a control that can have its selected state changed
	/// </summary>
	public interface ISelectable
	{ 
		/// <summary>
		/// Flag that indicates that the object is selected
		/// </summary>
		bool IsSelected { get; set; }
	}

}
