// Stand-in for the ad service's banner, which is not rebuilt: it only says that the banner shows.
using System;
using UnityEngine;

public class AdBanner : MonoBehaviour {
	void ShowBanner (){ Console.WriteLine("Ad banner shows"); }
}
