using UnityEngine;
using FSG.Log;
using FSG.Util;
using System.Collections.Generic;
using System;
using System.ComponentModel;

public class GameConstants{


	public static string PHOTON_VERSION_NUMBER = "1.0";
	public static int NUMBER_OF_GAMES_TO_SHOW_STATS = 3;
	public static int LENS_FLARE_IGNORE_LAYER_NUMBER = 10;
	public static readonly string ENVIRONMENT = EnvironmentName.Prod.ToString();
	public static string[] LoadingTips = {"Only lap times achieved during multiplayer races are ranked on the Leaderboards!",
										  "Fine tune control sensitivity for better car handling.",
										  "Experiment with different control methods to choose the one that suits you best.",
										  "Check out latest news on Facebook.com/DirtTrackinSprintCars",
										  "Login to Facebook to save your progress.",
										  "You get a tear off for every 5 laps you race. (Minimum of 6)",
										  "Set AI count to 0 for Hot Laps",
										  "You can reset Career progress from the Settings menu."
									    };  
	public const string ELLIPSES_TEXT = "...";
	public const string EMPTY_SCENE = "Empty";
	public static int AFK_TIMER = 300; // 5 mins
	public const string AI_ABBREVIATION = "AI";
	//game constants
	public static float WheelsRotationMultiplier = 1.6f;
	public static float MIN_SENSITIVITY = 0.1f;
	public static float MAX_SENSITIVITY = 2f;
	//arrows constants
	public static float ARROW_SENSITIVITY_DECEL_MS_VALUE = 0.5f;
	public static float ARROW_SENSITIVITY_DELTA_MS_VALUE = 1500f;
	public static float DEFAULT_ARROW_SENSITIVITY_MS_VALUE = 2500f;
	//steering wheel constants
	public static float STEERING_DELTA_ANGLE_VALUE = 50f;
	public static float DEFAULT_STEERING_TURN_ANGLE_VALUE = 200f;

	//scene names
	public const string BOOTSTRAP_SCENE = "Bootstrap";
	
	//enum constants
	public static int CONTROLMODE_LENGTH = EnumHelpers.GetLength(typeof(GameConstants.ControlMode));
	public static int AIDIFFICULTY_LENGTH = EnumHelpers.GetLength(typeof(GameConstants.AIDifficulty));
	public static int CARTYPES_LENGTH = EnumHelpers.GetLength(typeof(GameConstants.CarTypes));
	public static int TRACKS_LENGTH = EnumHelpers.GetLength(typeof(GameConstants.Tracks));


	//Prefs Constants
	public static int MAX_CHARS_IN_DEVICE_NAME = 25;

	//Server
	public const string SUCCESS_KEY = "Success";
	public static GameConstants.Driver[] MidgetDrivers = new GameConstants.Driver[] {
		Driver.Dirt_Trackin,
		Driver.Andy_Bradley,
		Driver.Blake_Bennington,
		Driver.Daison_Pursley,
		Driver.Dylan_Moan,
		Driver.Jeremiah_Green,
		Driver.Justin_Lewis,
		Driver.Justin_Rabon,
		Driver.Landon_Crawley,
		Driver.Levi_West,
		Driver.Marty_CastensJr,
		Driver.Quinn_Jones,
		Driver.Raymond_Holden,
		Driver.Scotty_Bradley,
		Driver.Trynt_Lloyd,
		Driver.Ty_Hulsey,
		Driver.Wesley_Smith,
		Driver.Tucker_Klaasmeyer,
		Driver.Grady_Mercer,
	};
	public static GameConstants.Driver[] NonWingedDrivers = new GameConstants.Driver[] {
		Driver.FSG_Mela,
		Driver.Sunny_Mela,
		Driver.Pluto_Mela,
		Driver.Dirt_Trackin,
		Driver.Alex_DeCamp,
		Driver.Brandon_Mattox,
		Driver.Cameron_Hagin,
		Driver.Charlie_BeldenJr,
		Driver.Craig_Carroll,
		Driver.Jason_McIntosh,
		Driver.Joey_Sylvester,
		Driver.Mike_Mueller,
		Driver.Mike_Sosebee,
		Driver.Rob_CahoJr,
		Driver.Tristan_Guardino,
		Driver.Ty_Hulsey,
		Driver.Tyler_Clem,
		Driver.Grant_Wresche,
	};
	public static GameConstants.Driver[] WingedDrivers = new GameConstants.Driver[] {
		Driver.FSG_Mela,
		Driver.Sunny_Mela,
		Driver.Pluto_Mela,
		Driver.Dirt_Trackin,
		Driver.Adam_Cruea,
		Driver.Bailey_Jean,
		Driver.Brett_Wilson,
		Driver.Brett_Wright,
		Driver.Eric_Riggins,
		Driver.James_Esmond,
		Driver.Jared_Horstman,
		Driver.Jeremy_Campbell,
		Driver.Kent_Buckley,
		Driver.Kyle_Fedyk,
		Driver.Michael_Tyre,
		Driver.Sadie_Siegel,
		Driver.Scottie_Gretzmacher,
		Driver.Tommy_Barber,
		Driver.Wayne_Kniffen,
		Driver.William_Fielding,
		Driver.Wyatt_Brown,
		Driver.Dewayne_White,
	};
	public static int DriverLength = EnumHelpers.GetLength(typeof(Driver));
	//Animation
	public static int PlayAnimationHashId = Animator.StringToHash("Play");

	private static readonly string PLATFORM_PC = "PC";
	private static readonly string PLATFORM_ANDROID = "Android";
	private static readonly string PLATFORM_IOS = "IOS";
	#if fsg_use_steam
	public static readonly string APPLICATION_VERSION_PLATFORM_SUFFIX = PLATFORM_PC;
	#elif fsg_platform_use_asset_pipeline
	public static readonly string APPLICATION_VERSION_PLATFORM_SUFFIX = PLATFORM_ANDROID;
	#elif fsg_disable_ios
	public static readonly string APPLICATION_VERSION_PLATFORM_SUFFIX = PLATFORM_ANDROID;
	#else
	public static readonly string APPLICATION_VERSION_PLATFORM_SUFFIX = PLATFORM_IOS;
	#endif
	//LocalNotifications
	private static readonly TimeSpan LOCALNOTIFICATION_HOUR_MULTIPLIER_TIMESPANS = new TimeSpan(1, 0, 0);
	private static readonly TimeSpan LOCALNOTIFICATION_DAY_MULTIPLIER_TIMESPANS = new TimeSpan(1, 0, 0, 0);
	public static readonly TimeSpan LOCALNOTIFICATION_COMEBACKTIMER_TIMESPAN = LOCALNOTIFICATION_DAY_MULTIPLIER_TIMESPANS;

	//Career
	public static GameConstants.Tracks[] CareerStage = new GameConstants.Tracks[] {
		Tracks.CushinPushin,
		Tracks.ElbowsUp,
		Tracks.Floodplains,
		Tracks.TheClip,
		Tracks.DTM,
		Tracks.DownUnderSpeedway,
	};
	
	public static GameConstants.Driver[] MidgetEasyDrivers = new GameConstants.Driver[] {
		Driver.Scotty_Bradley,
		Driver.Ty_Hulsey,
		Driver.Dylan_Moan,
		Driver.Wesley_Smith,
		Driver.Justin_Lewis,
		Driver.Justin_Rabon,
		Driver.Raymond_Holden,
		Driver.Andy_Bradley,
	};
	
	public static GameConstants.Driver[] MidgetMediumDrivers = new GameConstants.Driver[] {
		Driver.Justin_Lewis,
		Driver.Justin_Rabon,
		Driver.Raymond_Holden,
		Driver.Andy_Bradley,
		Driver.Blake_Bennington,
		Driver.Jeremiah_Green,
		Driver.Quinn_Jones,
		Driver.Levi_West,
	};
	
	public static GameConstants.Driver[] MidgetHardDrivers = new GameConstants.Driver[] {
		Driver.Andy_Bradley,
		Driver.Blake_Bennington,
		Driver.Jeremiah_Green,
		Driver.Quinn_Jones,
		Driver.Levi_West,
		Driver.Marty_CastensJr,
		Driver.Daison_Pursley,
		Driver.Landon_Crawley,
	};
	
	public static GameConstants.Driver[] NonWingedEasyDrivers = new GameConstants.Driver[] {
		Driver.Rob_CahoJr,
		Driver.Charlie_BeldenJr,
		Driver.Jason_McIntosh,
		Driver.Tyler_Clem,
		Driver.Joey_Sylvester,
		Driver.Craig_Carroll,
		Driver.Mike_Mueller,
		Driver.Brandon_Mattox,
	};
	
	public static GameConstants.Driver[] NonWingedMediumDrivers = new GameConstants.Driver[] {
		Driver.Tyler_Clem,
		Driver.Joey_Sylvester,
		Driver.Craig_Carroll,
		Driver.Mike_Mueller,
		Driver.Brandon_Mattox,
		Driver.Ty_Hulsey,
		Driver.Alex_DeCamp,
		Driver.Tristan_Guardino,
	};
	
	public static GameConstants.Driver[] NonWingedHardDrivers = new GameConstants.Driver[] {
		Driver.Mike_Mueller,
		Driver.Brandon_Mattox,
		Driver.Ty_Hulsey,
		Driver.Alex_DeCamp,
		Driver.Tristan_Guardino,
		Driver.Charlie_BeldenJr,
		Driver.Mike_Sosebee,
		Driver.Cameron_Hagin,
	};
	
	public static GameConstants.Driver[] WingedEasyDrivers = new GameConstants.Driver[] {
		Driver.Sadie_Siegel,
		Driver.Wyatt_Brown,
		Driver.Tommy_Barber,
		Driver.Michael_Tyre,
		Driver.Wayne_Kniffen,
		Driver.Dewayne_White,
		Driver.Brett_Wilson,
		Driver.Scottie_Gretzmacher,
	};
	
	public static GameConstants.Driver[] WingedMediumDrivers = new GameConstants.Driver[] {
		Driver.Dewayne_White,
		Driver.Brett_Wilson,
		Driver.Scottie_Gretzmacher,
		Driver.Eric_Riggins,
		Driver.Jared_Horstman,
		Driver.Kent_Buckley,
		Driver.Kyle_Fedyk,
		Driver.James_Esmond,
	};
	
	public static GameConstants.Driver[] WingedHardDrivers = new GameConstants.Driver[] {
		Driver.Jared_Horstman,
		Driver.Kent_Buckley,
		Driver.Kyle_Fedyk,
		Driver.James_Esmond,
		Driver.William_Fielding,
		Driver.Brett_Wilson,
		Driver.Bailey_Jean,
		Driver.Jeremy_Campbell,
	};

	public static string GetRandomLoadingTip()
	{
		return LoadingTips[UnityEngine.Random.Range(0, LoadingTips.Length)];
	}

	public static CarTypes GetCarTypeForDriver(Driver driver)
	{
		foreach (Driver wingedDriver in WingedDrivers)
		{
			if(wingedDriver == driver)
			{
				return CarTypes.WingedCar;
			}
		}

		foreach (Driver nonWingedDriver in NonWingedDrivers)
		{
			if (nonWingedDriver == driver)
			{
				return CarTypes.NonWingedCar;
			}
		}

		foreach(Driver midgetDriver in MidgetDrivers)
		{
			if(midgetDriver == driver)
			{
				return CarTypes.MidgetCar;
			}
		}
		FSGDebug.LogWarningFormat("Driver {0} is not listed under Winged/NonWinged or Midgets.", driver);
		return CarTypes.WingedCar;
	}

	public static FSGDriver GetDriverData(Driver driver)
	{
		foreach(FSGDriver driverData in FSGSingleton<ApplicationManager>.Instance.RegisteredDrivers)
		{
			if(driverData.DriverRef == driver)
			{
				return driverData;
			}
		}
		FSGDebug.LogErrorFormat("No registered driver data for {0}", driver);
		return null;
	}

	public static FSGDriver GetDriverData(string driverName)
	{
		if(!Enum.IsDefined(typeof(Driver), driverName))
		{
			return null;
		}

		Driver parsedDriver = (Driver)Enum.Parse(typeof(Driver), driverName);
		return GetDriverData(parsedDriver);
	}

	public static FSGDriver GetDriverDataFromRealName(string driverRealName)
	{
		foreach (FSGDriver driverData in FSGSingleton<ApplicationManager>.Instance.RegisteredDrivers)
		{
			if (String.Equals(driverData.RealName, driverRealName))
			{
				return GetDriverData(driverData.DriverRef);
			}
		}
		return null;
	}

	private const string DRIVER_RESOURCE_FILE_PATH = "DriverData/{0}/{1}_{2}";
	public static Texture GetDriverResource(Driver driver, CarTypes carType)
	{
		string driverRaw = driver.ToString();
		string[] split = driverRaw.Split(new char[]{'_'});
		Texture2D driverTextureData = Resources.Load<Texture>(String.Format(DRIVER_RESOURCE_FILE_PATH, carType.ToString(), split[0], split[1])) as Texture2D;
		return driverTextureData;
	}

	public static Driver[] GetDriversForCarType()
	{
		switch (FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Cars.LastPlayedCarType)
		{
			case GameConstants.CarTypes.MidgetCar:
				return MidgetDrivers;
			case GameConstants.CarTypes.WingedCar:
				return WingedDrivers;
			case GameConstants.CarTypes.NonWingedCar:
				return NonWingedDrivers;
			default:
				FSGDebug.LogErrorFormat("No drivers found for {0}.", FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Cars.LastPlayedCarType);
				return WingedDrivers;
		}
	}

	public static List<string> GetDriverNamesForCarType()
	{
		Driver[] driversForCarType = GetDriversForCarType();
		List<string> driverNamesForCarType = new List<string>();

		for (int i = 0; i < driversForCarType.Length; i++)
		{
			driverNamesForCarType.Add(driversForCarType[i].ToString());
		}
		return driverNamesForCarType;
	}

	// Application Settings
	public const string PROJECT_CODE = "SC";
	//WebServices (the live address is read from FSG_WEB_SERVICE_URL when set: the start points it at a local stand-in)
	private static string WEB_SERVICE_URL_LIVE { get { return Environment.GetEnvironmentVariable("FSG_WEB_SERVICE_URL") ?? "http://203.0.113.10:7777/"; } }
	private const string WEB_SERVICE_URL_DEV = "http://203.0.113.10:7777/";
	private const string WEB_SERVICE_LOG_SUBMISSION_ENDPOINT = "FSPostService.svc/FSPost/requestlogssubmission";
	
	public static string DEBUG_MANAGER_LOG_SUBMISSION_URL { get { return WEB_SERVICE_URL_LIVE + WEB_SERVICE_LOG_SUBMISSION_ENDPOINT; } }
	//Version/Updates
	public const string APPLICATION_PAGE = "market://details?id=com.dt.sprintcars";
	//Debug Manager
	public const int MIN_NUMBER_OF_TEAR_OFFS = 6;
	public const int NUMBER_LAPS_TO_ADD_TEAR_OFF = 5;
	public const string DEFAULT_DEVICE_NAME = "NoDeviceName";
	public const string TEMPLATE_SUBJECT = "[DT-SC Logs - v{0}] - '{1}' '{2} - {3}'";
	public const string TEMPLATE_BODY = "Contact Email:{0}{1}{0}{0}Comment:{0}'{2}'";
	
	public const float MIXER_MIN_VALUE = -80f;
	public const float MIXER_MAX_VALUE = 0f;

	public const string SFX_PARAMETER_NAME = "SFX";
	public const string MUSIC_PARAMETER_NAME = "Music";
	public const string SFX_VOLUME_KEY = "SFX_VOLUME_KEY";
	public const string MUSIC_VOLUME_KEY = "MUSIC_VOLUME_KEY";
	
	public const int NUMBER_OF_AI_CARS = 10;
	public const int MIN_LAP_VALUE = 5;
	public const int MAX_LAP_VALUE = 100;
	public const int RESTART_MAX_TIME = 60;
	public const byte MULTIPLAYER_DEFAULT_PLAYER_COUNT = 15;
	public const bool VERSION_MANAGER_PERFORM_LATEST_APPLICATION_VERSION_CHECK = true;
	
	//XP Constants
	private const int XP_FIRST_PLACE = 10;
	private const int XP_SECOND_PLACE = 8;
	private const int XP_THIRD_PLACE = 5;
	private const int XP_OTHER_PLACE = 1;
	private const int XP_HOTLAPS = 3;
	
	public const uint XPToGrantOnSeriesCompletion = 100;
	public const uint XPToGrantOnTotalCareerCompletion = 250;
	public static uint GetXpValueToGrant()
	{

		if(FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.LastRaceMode == GameConstants.RaceType.HotLaps)
		{
			return XP_HOTLAPS;
		}

		if(IRDSStatistics.CurrentCar.racePosition == 1)
		{
			return XP_FIRST_PLACE;
		}

		else if(IRDSStatistics.CurrentCar.racePosition == 2)
		{
			return XP_SECOND_PLACE;
		}

		else if (IRDSStatistics.CurrentCar.racePosition == 3)
		{
			return XP_THIRD_PLACE;
		}

		else
			return XP_OTHER_PLACE;

	}

	public enum RaceType
	{
		HotLaps,
		SinglePlayer,
		MultiPlayer,
		Career
	}

	public enum DayNight
	{
		[DescriptionAttribute("Day Time")]
		Day,
		[DescriptionAttribute("Night Time")]
		Night,
		[DescriptionAttribute("Sunset")]
		SunSet
	};
	
	public enum ControlMode
	{
		[DescriptionAttribute("Directional Arrows")]
		DirectionalArrows,
		[DescriptionAttribute("Virtual Wheel")]
		VirtualWheel,
		[DescriptionAttribute("Tilt Steering")]
		TiltSteering
	};
	
	public enum Driver{
		
		FSG_Mela,
		Sunny_Mela,
		Pluto_Mela,
		Dirt_Trackin,

		//Winged Cars
		Adam_Cruea,
		Bailey_Jean,
		Brett_Wilson,
		Brett_Wright,
		Tucker_Klaasmeyer,
		Eric_Riggins,
		James_Esmond,
		Jared_Horstman,
		Jeremy_Campbell,
		Kent_Buckley,
		Kyle_Fedyk,
		Michael_Tyre,
		Sadie_Siegel,
		Scottie_Gretzmacher,
		Tommy_Barber,
		Wayne_Kniffen,
		William_Fielding,
		Wyatt_Brown,

		//Non Winged cars
		Alex_DeCamp,
		Brandon_Mattox,
		Cameron_Hagin,
		Charlie_BeldenJr,
		Craig_Carroll,
		Jason_McIntosh,
		Joey_Sylvester,
		Mike_Mueller,
		Mike_Sosebee,
		Rob_CahoJr,
		Tristan_Guardino,
		Ty_Hulsey,
		Tyler_Clem,

		//Midget cars
		Andy_Bradley,
		Blake_Bennington,
		Daison_Pursley,
		Dylan_Moan,
		Jeremiah_Green,
		Justin_Lewis,
		Justin_Rabon,
		Landon_Crawley,
		Levi_West,
		Marty_CastensJr,
		Quinn_Jones,
		Raymond_Holden,
		Scotty_Bradley,
		Trynt_Lloyd,
		Wesley_Smith,
		Dewayne_White,
		Tony_Griffin = 51,
		Kyle_Cruea,
		Grant_Wresche,
		Grady_Mercer
	};
	
	public enum LogInMode
	{
		None,
		Guest,
		Facebook,
		Steam,
		GameCenter,
	}
	
	public enum ScrollableMenu
	{
		HomeScreen,
		SinglePlayer,
		MultiPlayerLobby,
		CareerScreen,
	};
	
	public enum Tracks
	{
		[DescriptionAttribute("Atomic Speedway")]
		AtomicSpeedway,
		[DescriptionAttribute("Brownstown")]
		Brownstown,
		[DescriptionAttribute("Cushin Pushin")]
		CushinPushin,
		[DescriptionAttribute("Dirt Trackin Motorplex")]
		DTM,
		[DescriptionAttribute("Elbows Up")]
		ElbowsUp,
		[DescriptionAttribute("Fairbury Speedway")]
		FairburySpeedway,
		[DescriptionAttribute("Floodplains")]
		Floodplains,
		[DescriptionAttribute("Gateway Dirt Nationals")]
		GatewayDirtNationals,
		[DescriptionAttribute("Kentucky Lake Speedway")]
		KentuckyLakeSpeedway,
		[DescriptionAttribute("Lucas Oil Speedway")]
		LucasOilSpeedway,
		[DescriptionAttribute("Portsmouth")]
		Portsmouth,
		[DescriptionAttribute("Slide Job City")]
		SlideJobCity,
		[DescriptionAttribute("Sniper Speedway")]
		SniperSpeedway,
		[DescriptionAttribute("The Clip")]
		TheClip,
		[DescriptionAttribute("USA Raceway")]
		USARaceway,
		[DescriptionAttribute("Down Under Speedway")]
		DownUnderSpeedway,
	};
	
	public enum CarTypes{
		[DescriptionAttribute("Winged")]
		WingedCar,
		[DescriptionAttribute("Non-Winged")]
		NonWingedCar,
		[DescriptionAttribute("Midgets")]
		MidgetCar
	};
	
	public enum CareerSeries
	{
		[DescriptionAttribute("Midgets Easy")]
		MidgetCarEasy,
		[DescriptionAttribute("Midgets Medium")]
		MidgetCarMedium,
		[DescriptionAttribute("Midgets Hard")]
		MidgetCarHard,
		[DescriptionAttribute("Non Winged Easy")]
		NonWingedCarEasy,
		[DescriptionAttribute("Non Winged Medium")]
		NonWingedCarMedium,
		[DescriptionAttribute("Non Winged Hard")]
		NonWingedCarHard,
		[DescriptionAttribute("Winged Easy")]
		WingedCarEasy,
		[DescriptionAttribute("Winged Medium")]
		WingedCarMedium,
		[DescriptionAttribute("Winged Hard")]
		WingedCarHard,
	}
	
	public enum AIDifficulty
	{
		Easy,
		Medium,
		Hard
	}

	//Camera Locations
	public enum CarCameraTypes
	{
		ExteriorNear,
		ExteriorFar,
		WheelRight,
		WheelLeft,
		Roof,
		Interior,
		Hood,
	}
	
}
