// Stand-in for the COM interfaces of the product's native MIME library (mimecom.dll, interop assembly
// LANDETRO.MimeCOM): a MIME message is a tree of entities with headers, a body (GetData) and children.
// Only the members the product calls. Implemented by MimeEntityObject over MimeKit.
using System.Collections;

namespace LANDETRO.MimeCOM
{
	/// <summary>One header of an entity.</summary>
	public interface IHeaderField
	{
		string Name { get; }
		string Value { get; }
	}

	/// <summary>The headers of one name, in order; [i] is null past the end.</summary>
	public interface HeaderCollectionClass
	{
		int Length { get; }
		IHeaderField this[int index] { get; }
	}

	/// <summary>A list of entities (children or attachments).</summary>
	public interface IMimeEntityCollection
	{
		IEnumerator GetEnumerator();
		int Length { get; }
		IMimeEntity this[int index] { get; }
		void Remove(int index);
	}

	public interface IMimeEntity
	{
		/// <summary>Adds a child entity with the given Content-Type (header value).</summary>
		IMimeEntity AddBodyPart(string ContentType);
		/// <summary>The headers of that name.</summary>
		HeaderCollectionClass GetHeader(string Name);
		/// <summary>Replaces all headers of that name with one.</summary>
		void SetHeader(string Header, string Value);
		/// <summary>The decoded body as an IStream (System.Runtime.InteropServices.ComTypes), at its start.</summary>
		object GetData();
		bool IsMultipart { get; }
		IMimeEntityCollection Children { get; }
		/// <summary>The file name of an attachment, else empty.</summary>
		string FileName { get; }
		/// <summary>"type/subtype" in lower case.</summary>
		string ContentType { get; }
		string Charset { get; }
	}

	public interface IMimeMessage
	{
		bool MimeFormatted { get; set; }
		/// <summary>Replaces the message with the one read from the IStream.</summary>
		void Load(object pStream);
		/// <summary>Writes the message to the IStream; bStuffDot doubles a '.' at a line start (SMTP).</summary>
		void Save(object pStream, bool bStuffDot);
		/// <summary>Adds an attachment entity (the message becomes multipart/mixed if it is not multipart).</summary>
		IMimeEntity AddAttachment(string ContentType, string FileName, bool bCompressed);
	}
}
