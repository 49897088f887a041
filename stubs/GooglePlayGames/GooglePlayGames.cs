// Stand-in for Google Play Games (sign-in and cloud saves) and Unity's Social API: a service that
// cannot be had here. Never authenticated: Authenticate answers false, the saved-game calls a failure.
using System;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		public static bool DebugLogEnabled { get; set; }
		public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();
		/// <summary>
		/// Ignores the configuration, unlike the plugin, which keeps it for the client it builds.
		/// </summary>
		public static void InitializeInstance(PlayGamesClientConfiguration configuration) { }
		/// <summary>
		/// Returns the instance without setting Social.Active, which the plugin's Activate does.
		/// </summary>
		public static PlayGamesPlatform Activate() { return Instance; }
		public bool IsAuthenticated() { return false; }
		public ISavedGameClient SavedGame { get; } = new OfflineSavedGameClient();

		class OfflineSavedGameClient : ISavedGameClient
		{
			public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
			{
				callback(SavedGameRequestStatus.AuthenticationError, null);
			}
			public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
			{
				completedCallback(SavedGameRequestStatus.AuthenticationError, null);
			}
			public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
			{
				callback(SavedGameRequestStatus.AuthenticationError, null);
			}
		}
	}
}

namespace GooglePlayGames.BasicApi
{
	public enum DataSource { ReadCacheOrNetwork = 1, ReadNetworkOnly = 2 }

	public struct PlayGamesClientConfiguration
	{
		public class Builder
		{
			/// <summary>
			/// Both calls change nothing here, unlike the plugin, where they add saved-game and
			/// Google+ settings to the configuration.
			/// </summary>
			public Builder EnableSavedGames() { return this; }
			public Builder RequireGooglePlus() { return this; }
			public PlayGamesClientConfiguration Build() { return new PlayGamesClientConfiguration(); }
		}
	}
}

namespace GooglePlayGames.BasicApi.SavedGame
{
	public enum ConflictResolutionStrategy { UseLongestPlaytime = 0, UseOriginal = 1, UseUnmerged = 2 }
	public enum SavedGameRequestStatus { Success = 1, TimeoutError = -1, InternalError = -2, AuthenticationError = -3, BadInputError = -4 }
	public interface ISavedGameMetadata { }
	public struct SavedGameMetadataUpdate
	{
		public struct Builder
		{
			public SavedGameMetadataUpdate Build() { return new SavedGameMetadataUpdate(); }
		}
	}
	public interface ISavedGameClient
	{
		void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
		void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
		void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		void Authenticate(Action<bool> callback);
	}
}

namespace UnityEngine
{
	public static class Social
	{
		class OfflineUser : SocialPlatforms.ILocalUser
		{
			public void Authenticate(Action<bool> callback) { callback(false); }
		}
		public static SocialPlatforms.ILocalUser localUser { get; } = new OfflineUser();
	}
}
