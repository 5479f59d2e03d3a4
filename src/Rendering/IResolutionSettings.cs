/*
 * Read-only display mode with string lists of available resolutions and refresh rates, a width and
 * height check, and a settable change callback.
 */
using System;

namespace Carbon.Core.Rendering
{
	public interface IResolutionSettings
	{
		bool Fullscreen { get; }
		IntVector2 Resolution { get; }
		int RefreshRate { get; }

		Action OnResolutionChanged { get; set; }

		Collections.Collection<string> AvailableResolutions { get; }
		Collections.Collection<string> AvailableRefreshRates { get; }

		bool ValidateResolution(int width, int height);
	}
}
