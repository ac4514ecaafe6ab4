/*
 * Holds static flags for pause, debug, music and sound effects, and an UnlockGold amount of 50000.
 * IsMusicAvailable logs a line and then asks the native yodo1_sdk_4_game library through P/Invoke.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public class Yodo1Manage : MonoBehaviour {

	// 是否暂停状态
	public static bool Yodo1_Pause = false;

	// 是否暂停状态
	public static bool Yodo1_Pause_Other = false;
	// 是否是debug 环境
	public static bool Yodo1_Debug = false; 

	// 是否允许背景声音
	public static bool Yodo1_Sound_Music = false; 
	// 是否允许音效声音
	public static bool Yodo1_Sound_Effect = false;

	public static int UnlockGold = 50000;

	public static bool IsMusicAvailable(){
		Debug.Log("c# IsMusicAvailable");
		return Yodo14GameBasic_IsMusicAvailable();
	}


	[DllImport("yodo1_sdk_4_game")]
	private static extern bool Yodo14GameBasic_IsMusicAvailable();
}
