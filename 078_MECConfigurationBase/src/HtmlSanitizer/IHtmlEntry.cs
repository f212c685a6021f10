/*
 * An interface exposing a single read-write string property, Entry.
 */
namespace MEC.Configuration.Base.HtmlSanitizer
{
  
	public interface IHtmlEntry
	{
		string Entry { get; set; } 
	} 
};
