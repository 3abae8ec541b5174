using Plugin.MediaManager.Abstractions.Enums;

namespace Music
{
   public static class YouTubePlayerConstants
   {
      public enum PlayerError
      {
         /// <summary>
         /// HTML Error - 2: The request contains an invalid parameter value;
         /// for example, this error occurs if you specify a video ID that does not have 11 characters,
         /// or if the video ID contains invalid characters, such as exclamation points or asterisks.
         /// </summary>
         InvalidParameterInRequest_2 = 2,
         Html5PlayerError_5 = 5,
         VideoNotFound_100 = 100,
         VideoNotPlayableInEmbeddedPlayer_101 = 101,
         VideoNotPlayableInEmbeddedPlayer_150 = 150,
         YouTubePlayerUnexpectedReset = 999,
      }

      public enum PlayerState
      {
         Unstarted = -1,
         Ended = 0,
         Playing = 1,
         Paused = 2,
         Buffering = 3,
         VideoCued = 5,
      }

      /// <summary>
      /// The cast never fails; an int outside the enum stays an unnamed PlayerState value and falls
      /// to Stopped below.
      /// </summary>
      public static PlayerState ParsePlayerState(int state)
      {
         return (PlayerState)state;
      }

      /// <summary>
      /// Unknown codes pass through unchanged as unnamed PlayerError values.
      /// </summary>
      public static PlayerError ParsePlayerError(int error)
      {
         return (PlayerError)error;
      }

      /// <summary>
      /// Only Buffering, Playing and Paused have matching statuses; Unstarted, Ended, VideoCued and
      /// any unknown value all map to Stopped.
      /// </summary>
      public static MediaPlayerStatus GetCompatValueByYouTubePlayerState(PlayerState state)
      {
         switch (state)
         {
            case PlayerState.Buffering:
               return MediaPlayerStatus.Loading;
            case PlayerState.Playing:
               return MediaPlayerStatus.Playing;
            case PlayerState.Paused:
               return MediaPlayerStatus.Paused;
            default:
               return MediaPlayerStatus.Stopped;
         }
      }
   }
}
