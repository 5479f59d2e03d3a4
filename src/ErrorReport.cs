/*
 * Holds the fields of one crash report plus its attached files, and encodes an attached file as
 * gzip-compressed base64 text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using Carbon.Core.IO.Streams;

namespace Carbon.Core
{
	public class ErrorReport
	{

		public string Database;
		public string App;
		public string Version;
		public string Stacktrace;
		public string Key;

		public string UserName;
		public string UserEmail;
		public string Description;

		public List< FileData > Files;

		public class FileData
		{
			public string Name;
			public byte[] Data;

			[MethodImpl(MethodImplOptions.NoInlining)]
			public string Encode()
			{
                // Encode reads the file named by Name beside the executable, and leaves the
                // compressed bytes in Data.
                string filePath = System.IO.Path.Combine( ApplicationReporting.ExecutablePath, Name );
                Data = File.ReadAllBytes( filePath );
                using ( MemoryStream mem = new MemoryStream() )
                using ( GZipStream stream = new GZipStream( mem, CompressionMode.Compress ) )
                {
                    stream.Write( Data, 0, Data.Length );
                    // Closing the GZipStream writes the gzip trailer before mem is read, and
                    // ToArray still works on the closed MemoryStream.
                    stream.Close();

                    Data = mem.ToArray();
                }

                return Convert.ToBase64String( Data );
			}
		}
	}
}
