/*
 * Turns unhandled exceptions in the current AppDomain into ErrorReports and passes them to a
 * reporter. Begin stores the reporter and subscribes, and End unsubscribes; calling Begin twice
 * subscribes twice, so each crash is then reported twice. The handler collects the chain of
 * exception messages and the stack trace, then reads key=value lines from the file named by
 * PlatformEnv to fill in database, user name and error key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Carbon.Core.IO;

namespace Carbon.Core
{
	public class ApplicationExceptionErrorListener : IErrorListener
	{
		IErrorReporter mReporter = null;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Begin( IErrorReporter reporter )
		{
			mReporter = reporter;
			AppDomain.CurrentDomain.UnhandledException += OnException;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnException( object sender, UnhandledExceptionEventArgs e )
		{
			Exception exc = (Exception)e.ExceptionObject;

			ErrorReport report = new ErrorReport();

			report.App = ApplicationReporting.PlatformExeurtableName;
			report.Version = "Q4 VS3";
			report.UserName = "N/A";
			report.UserEmail = "N/A";

			// Each message in the InnerException chain goes on its own CRLF-terminated line,
			// outermost first.
			string description = exc.Message + (char)13 + (char)10;
			if( exc.InnerException != null )
			{
				description += exc.InnerException.Message + (char)13 + (char)10;

				Exception inner = exc.InnerException.InnerException;
				while( inner != null )
				{
					description += inner.Message + (char)13 + (char)10;
					inner = inner.InnerException;
				}
			}
			report.Description = description;
			report.Stacktrace = exc.StackTrace;

			if( ApplicationReporting.PlatformEnv != "" )
			{
				ErrorReport.FileData file = new ErrorReport.FileData();

				string logPath = System.IO.Path.Combine( ApplicationReporting.ExecutablePath, ApplicationReporting.PlatformEnv );
				if( File.Exists( logPath ) )
				{
					if( File.GetAttributes( logPath ) != FileAttributes.Directory )
					{
						string[] contents = File.ReadAllLines( logPath );
						file.Name = ApplicationReporting.PlatformEnv;

						foreach( string line in contents )
						{
							if( line.Trim( new char[] { ' ', (char)13, (char)10 } ) != "" )
							{
								int idx = line.IndexOf( '=' );
								if( idx > -1 )
								{
									// The key is lowercased but not trimmed, so Database="Main"
									// sets Database to Main while a space before '=' leaves the
									// key unmatched; quotes around the value are stripped, and a
									// later line overrides an earlier one.
									string key = line.Substring( 0, idx ).ToLower();
									string val = line.Substring( idx + 1 ).Trim().Trim(new char[]{'\"'});
										
									if( key == "database" ) report.Database = val;
									else if( key == "username" ) report.UserName = val;
									else if( key == "errorkey" ) report.Key = val;
								}
							}
						}

						if( report.Database == null )
						{
							report.Database = "Unknown";
						}
					}
				}

				// The entry is added whenever PlatformEnv is non-empty, even if the file was
				// missing; Data is left for FileData.Encode to fill.
				report.Files = new List<ErrorReport.FileData>();
				report.Files.Add( file );
			}

			mReporter.PrepareAndSendReport( report );
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void End()
		{
			AppDomain.CurrentDomain.UnhandledException -= OnException;
		}
	}
}
