namespace Hymn
{
	using System.IO;
	using System.Text;

	/// <summary>
	/// Reads a multipart/form-data body and keeps the bytes of the named file part
	/// </summary>
	public class HttpMultipartParser
	{
		public HttpMultipartParser(Stream stream, string filePartName)
		{
			this.Parse(stream, filePartName);
		}

		/// <summary>
		/// True if the named part was found, false otherwise
		/// </summary>
		public bool Success { get; private set; }

		/// <summary>
		/// The content of the named part
		/// </summary>
		public byte[] FileContents { get; private set; }

		private void Parse(Stream stream, string filePartName)
		{
			byte[] data = Misc.ToByteArray(stream);
			// The first line of the body is the delimiter, e.g. "--boundary".
			int lineEnd = Misc.IndexOf(data, Encoding.UTF8.GetBytes("\r\n"), 0);
			if (data.Length == 0 || lineEnd <= 0)
			{
				return;
			}
			byte[] delimiter = Encoding.UTF8.GetBytes("\r\n" + Encoding.UTF8.GetString(data, 0, lineEnd));
			byte[] headerEnd = Encoding.UTF8.GetBytes("\r\n\r\n");
			int start = lineEnd;
			while (start >= 0)
			{
				int bodyStart = Misc.IndexOf(data, headerEnd, start);
				if (bodyStart < 0)
				{
					return;
				}
				string headers = Encoding.UTF8.GetString(data, start, bodyStart - start);
				bodyStart += headerEnd.Length;
				int bodyEnd = Misc.IndexOf(data, delimiter, bodyStart);
				if (bodyEnd < 0)
				{
					return;
				}
				if (headers.Contains("name=\"" + filePartName + "\""))
				{
					this.FileContents = new byte[bodyEnd - bodyStart];
					System.Array.Copy(data, bodyStart, this.FileContents, 0, this.FileContents.Length);
					this.Success = true;
					return;
				}
				start = bodyEnd + delimiter.Length;
			}
		}
	}
}
