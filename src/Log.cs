/*
 * Passes warnings and errors to the log source that Init stores, so Init must run before any
 * Warning or Error.
 */
using BepInEx.Logging;

namespace MoreDrones {
	internal static class Log {
		private static ManualLogSource logger;

		internal static void Init(ManualLogSource logSource) {
			logger = logSource;
		}

		internal static void Warning(object data) => logger.LogWarning(data);

		internal static void Error(object data) => logger.LogError(data);
	}
}
