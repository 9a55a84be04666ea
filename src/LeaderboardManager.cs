/*
 * Writes and reads best-lap leaderboards on PlayFab, one statistic per track and car pair. Times
 * are stored as int.MaxValue minus time times one million, so a shorter time gives a larger value.
 * Reads convert each entry back and skip zero values. The callback gets an empty list when not
 * logged in or on any request failure.
 */
using System;
using System.Collections.Generic;
using FSG.Log;
using PlayFab;
using PlayFab.ClientModels;

public class LeaderboardManager : FSGSingleton<LeaderboardManager>
{
	/// <summary>
	/// One formatted leaderboard row returned to callers.
	/// </summary>
	public class LeaderboardBestLapTimeData
	{
		public string PlayerName;
		public int Position;
		public float BestLapTime;

		public override string ToString()
		{
			return string.Format( "Display Name : {0}, Position : {1}, BestLapTime : {2}", PlayerName, Position, BestLapTime );
		}
	}

	const int RESULTS_TO_RETURN = 25; //generally displaying top 10 + player position - multiply by 2.5 not to get mutch results with one request

	/// <summary>
	/// A time of 83.5 is stored as int.MaxValue minus 83,500,000.
	/// </summary>
	const float CONVERTION_VALUE = 1000000f;

	/// <summary>
	/// Filled with the track first and the car type second, using their enum names.
	/// </summary>
	const string LEADERBOARD_STATISTIC_NAME_FORMAT = "{0}_{1}_BestLapTime";

	/// <summary>
	/// Uses the last played car and track from preferences; when not logged in it only logs and
	/// sends nothing.
	/// </summary>
	public void PushLeaderboardTime( float time )
	{
		if ( !PlayFabClientAPI.IsClientLoggedIn() )
		{
			FSGDebug.Log( "Playfab not logged in" );
			return;
		}
		
		int timeInt = ConvertTimeToInt( time );
		
		string leaderboardStatisticName = GetLeaderboardName( FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Cars.LastPlayedCarType, FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Tracks.LastPlayedTrack );

		FSGDebug.LogFormat( "{0} Source Time {1}. int Time {2}", leaderboardStatisticName, time, timeInt );

		UpdatePlayerStatisticsRequest updatePlayerStatisticsRequest = new UpdatePlayerStatisticsRequest
		{
			Statistics = new List<StatisticUpdate>
			{
				new StatisticUpdate
				{
					StatisticName = leaderboardStatisticName,
					Value = timeInt
				}
			}
		};

		Action<UpdatePlayerStatisticsResult> successCallback = ( result ) =>
		{
			FSGDebug.Log( "Success push leaderboard time" );
		};

		Action<PlayFabError> failCallback = error =>
		{
			FSGDebug.Log( error.ToString() );
		};

		PlayFabClientAPI.UpdatePlayerStatistics( updatePlayerStatisticsRequest, successCallback, failCallback );
	}

	/// <summary>
	/// With targetAtPlayer it asks for entries around the player, otherwise the top of the board,
	/// both capped at resultsToReturn; the callback runs once on every path.
	/// </summary>
	public void GetLeaderboardsData( GameConstants.CarTypes carType, GameConstants.Tracks track, Action<List<LeaderboardBestLapTimeData>> callback, bool targetAtPlayer = false, int resultsToReturn = RESULTS_TO_RETURN )
	{
		// When not logged in, the callback gets an empty list at once.
		if ( !PlayFabClientAPI.IsClientLoggedIn() )
		{
			FSGDebug.Log( "Playfab not logged in" );
			callback( new List<LeaderboardBestLapTimeData>() );
			return;
		}

		string leaderboardStatisticName = GetLeaderboardName( carType, track );

		if ( targetAtPlayer )
		{
			var getLeaderboardAroundPlayerRequest = new GetLeaderboardAroundPlayerRequest
			{
				StatisticName = leaderboardStatisticName,
				MaxResultsCount = resultsToReturn
			};

			Action<GetLeaderboardAroundPlayerResult> successCallback = result =>
			{
				var formattedData = GetFormattedLeaderboardData( result.Leaderboard );
				
				FSGDebug.Log( "Leaderboard data received" );
				callback( formattedData );
			};

			Action<PlayFabError> failCallback = error =>
			{
				callback( new List<LeaderboardBestLapTimeData>() );
			};

			PlayFabClientAPI.GetLeaderboardAroundPlayer( getLeaderboardAroundPlayerRequest, successCallback, failCallback );
		}
		else
		{
			var getLeaderboardRequest = new GetLeaderboardRequest
			{
				StatisticName = leaderboardStatisticName,
				MaxResultsCount = resultsToReturn
			};

			Action<GetLeaderboardResult> successCallback = result =>
			{
				var formattedData = GetFormattedLeaderboardData( result.Leaderboard );

				FSGDebug.Log( "Leaderboard recieved complete" );
				callback( formattedData );
			};

			Action<PlayFabError> failCallback = error =>
			{
				callback( new List<LeaderboardBestLapTimeData>() );
			};

			PlayFabClientAPI.GetLeaderboard( getLeaderboardRequest, successCallback, failCallback );
		}
	}

	List<LeaderboardBestLapTimeData> GetFormattedLeaderboardData ( List<PlayerLeaderboardEntry> leaderboardSourceData )
	{
		List<LeaderboardBestLapTimeData> formattedData = new List<LeaderboardBestLapTimeData>();
		foreach ( PlayerLeaderboardEntry sourceData in leaderboardSourceData )
		{
			// A zero value would convert to a huge time, so it is left out.
			if ( sourceData.StatValue == 0 ){ continue; }

			LeaderboardBestLapTimeData data = new LeaderboardBestLapTimeData
			{
				PlayerName = sourceData.DisplayName,
				Position = sourceData.Position,
				BestLapTime = ConvertTimeToFloat( sourceData.StatValue )
			};
			
			formattedData.Add( data );
		}
		
		return formattedData;
	}

	static string GetLeaderboardName( GameConstants.CarTypes carType, GameConstants.Tracks track )
	{
		return string.Format( LEADERBOARD_STATISTIC_NAME_FORMAT, track, carType );
	}

	/// <summary>
	/// The float result is truncated by the int cast.
	/// </summary>
	int ConvertTimeToInt( float time )
	{
		return ( int ) ( int.MaxValue - time * CONVERTION_VALUE );
	}
	
	/// <summary>
	/// Reverses ConvertTimeToInt: int.MaxValue minus 83,500,000 turns back into about 83.5.
	/// </summary>
	float ConvertTimeToFloat( int time )
	{
		return ( int.MaxValue - time ) / CONVERTION_VALUE;
	}
}
