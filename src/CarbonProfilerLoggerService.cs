/*
 * Keeps a live list of profilers in step with the CarbonProfilers add and remove events and runs
 * one logging session at a time. A session writes its settings to an XML file in a new folder and
 * then gives a pooled ProfilerLogger to each profiler whose category matches. Loggers move from
 * the pool into the active list when logging begins and back to the pool when it stops. SetUp must
 * run before any session call, because it creates both collections and fills the pool. TearDown
 * only reports a session that was left open.
 */
namespace Carbon.Core
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Runtime.CompilerServices;
	using Carbon.CarbonServices;
	using Carbon.Common;
	using Carbon.Core.Collections;
	using Carbon.Core.Pooling;
	using Carbon.Core.Save;
	using Carbon.Core.Services;
	using Carbon.Core.Utility.Profiler;

	public class CarbonProfilerLoggerService : ISetUp
	{
		#region Consts
		private const int kNumExpectedProfilers = 10;
		#endregion

		#region Members

		/// <summary>
		/// Filled only by the profiler add and remove handlers. It therefore holds only profilers
		/// added after SetUp subscribed to those events.
		/// </summary>
		public readonly Collection<CarbonProfilerBase> AllProfilers = new Collection<CarbonProfilerBase>(kNumExpectedProfilers);

		/// <summary>
		/// Holds the idle loggers. Together with mActivelyLoggedProfilers, this accounts for every
		/// logger created in SetUp.
		/// </summary>
		private StackPool<ProfilerLogger> mLoggerPool;
		private Collection<ProfilerLogger> mActivelyLoggedProfilers;
		#endregion

		#region Methods

		[MethodImpl(MethodImplOptions.NoInlining)]
		void ISetUp.SetUp()
		{
			CarbonProfilers.kProfilerAdded += OnCarbonProfilerAdded;
			CarbonProfilers.kProfilerRemoved += OnProfilerRemoved;

			// Ten loggers are created up front and the pool is never refilled with new ones. An
			// eleventh profiler logged at the same time gets null from BeginLoggingProfiler.
			int capacity = 10;
			mActivelyLoggedProfilers = new Collection<ProfilerLogger>(capacity);
			mLoggerPool = new StackPool<ProfilerLogger>(capacity);
			for (int i = 0; i < capacity; ++i)
			{
				mLoggerPool.Push(new ProfilerLogger());
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void ISetUp.TearDown()
		{
			CarbonProfilers.kProfilerAdded -= OnCarbonProfilerAdded;
			CarbonProfilers.kProfilerRemoved -= OnProfilerRemoved;

			if (mActivelyLoggedProfilers != null && mActivelyLoggedProfilers.Count > 0)
			{
				DedicatedLoggerService.Log("CarbonProfilerLogger shut down without ending the logging session!", LogType.Error);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnProfilerRemoved(CarbonProfilerBase obj)
		{
			AllProfilers.Remove(obj);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnCarbonProfilerAdded(CarbonProfilerBase obj)
		{
			AllProfilers.Add(obj);
		}


		[MethodImpl(MethodImplOptions.NoInlining)]
		public void StartLoggingSession(string categories, int CSVWriteWindow, bool isLoggingCSVData)
		{
			// Any logger still active blocks a new session. FinishLoggingSession must empty the
			// active list before the next start.
			if (mActivelyLoggedProfilers.Count > 0)
			{
				DedicatedLoggerService.Log("Trying to start a logging session with already pending ProfilerLoggers!", LogType.Error);
				return;
			}
			// Gives up only when the dump location is not a valid path and the base application
			// directory also cannot be ensured.
			if (!Paths.IsPathValid(ProfilerLogger.kBaseProfilingDumpLocation) && !Paths.EnsureDirectory(Paths.BaseQualifiedAppLocation))
			{
				return;
			}

			// The folder name is an underscore, the current Unix time in milliseconds, another
			// underscore, then the raw categories string. Each session therefore gets its own
			// folder under the dump location.
			string logSessionFolderName = Paths.TrimPath(Path.Combine(ProfilerLogger.kBaseProfilingDumpLocation, $"_{DateTimeOffset.Now.ToUnixTimeMilliseconds()}_{categories}"));
			Paths.EnsureDirectory(logSessionFolderName);

			// Element names come from nameof on the parameters. Renaming a parameter changes the
			// element names written to SessionData.session.
			using (XmlTextWriterWrapped sessionWriter = new XmlTextWriterWrapped(Path.Combine(logSessionFolderName, "SessionData.session"), Constants.CarbonEncoding, FileMode.Create))
			{
				sessionWriter.WriteStartDocument();

				sessionWriter.WriteStartElement(nameof(categories));
				sessionWriter.WriteValue(categories);
				sessionWriter.WriteEndElement();

				sessionWriter.WriteStartElement(nameof(CSVWriteWindow));
				sessionWriter.WriteValue(CSVWriteWindow);
				sessionWriter.WriteEndElement();

				sessionWriter.WriteStartElement(nameof(isLoggingCSVData));
				sessionWriter.WriteValue(isLoggingCSVData);
				sessionWriter.WriteEndElement();

				sessionWriter.WriteEndDocument();
			}

			// Every profiler is tested against the categories string. Each one that matches takes
			// a logger from the pool.
			for (int i = AllProfilers.Count - 1; i >= 0; --i)
			{
				CarbonProfilerBase profiler = AllProfilers[i];
				if (SensitiveCategories.IsInCategory(categories, profiler.ProfilerCategory))
				{
					BeginLoggingProfiler(profiler, CSVWriteWindow, isLoggingCSVData, logSessionFolderName);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ProfilerLogger BeginLoggingProfiler(CarbonProfilerBase profiler, int writeWindow, bool isLoggingCSVData, string folderName)
		{
			if (mLoggerPool.IsEmpty())
			{
				DedicatedLoggerService.Log("Trying to begin logging without any free ProfilerLoggers left!", LogType.Error);
				return null;
			}

			// The logger is recorded as active before BeginLogging runs. FinishLoggingSession will
			// therefore still reach it even if its logging never starts properly.
			ProfilerLogger logger = mLoggerPool.Pop();
			mActivelyLoggedProfilers.Add(logger);

			logger.BeginLogging(profiler, writeWindow, isLoggingCSVData, folderName);
			return logger;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void StopLoggingProfiler(ProfilerLogger profilerLogger)
		{
			// The logger goes back to the pool before StopLogging is called on it.
			mActivelyLoggedProfilers.Remove(profilerLogger);
			mLoggerPool.Push(profilerLogger);

			profilerLogger.StopLogging();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void FinishLoggingSession()
		{
			if (mActivelyLoggedProfilers.IsNullOrEmpty())
			{
				return;
			}
			// The loop runs backwards because StopLoggingProfiler removes the current entry from
			// this same list. Going from the end keeps the lower indices valid.
			for (int i = mActivelyLoggedProfilers.Count - 1; i >= 0; --i)
			{
				StopLoggingProfiler(mActivelyLoggedProfilers[i]);
			}
		}
		#endregion
	}
}
