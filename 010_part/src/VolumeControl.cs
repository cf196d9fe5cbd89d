using UnityEngine;
using System;
using System.Runtime.InteropServices;

public static class VolumeControl
{
	private static bool isMuted = false;

	// ========== MUTE SYSTEM SOUND ==========
	public static void MuteSystemSound()
	{
		if(isMuted) return;

		#if UNITY_STANDALONE_WIN
		MuteWindows();
		#endif

		isMuted = true;
	}

	// ========== UNMUTE SYSTEM SOUND ==========
	public static void UnmuteSystemSound()
	{
		if(!isMuted) return;

		#if UNITY_STANDALONE_WIN
		UnmuteWindows();
		#endif

		isMuted = false;
	}

	// ========== WINDOWS FUNCTIONS ==========
	#if UNITY_STANDALONE_WIN
	[DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
	private static extern IntPtr SendMessageW(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

	private const int WM_APPCOMMAND = 0x319;
	private const int APPCOMMAND_VOLUME_MUTE = 0x80000;

	private static void MuteWindows()
	{
		try
		{
			SendMessageW(new IntPtr(-1), WM_APPCOMMAND, IntPtr.Zero, new IntPtr(APPCOMMAND_VOLUME_MUTE));
		}
		catch(Exception e)
		{
			UnityEngine.Debug.Log("[VOLUME] Could not mute on Windows: " + e.Message);
		}
	}

	private static void UnmuteWindows()
	{
		try
		{
			// The mute command toggles, so sending it again restores the sound
			SendMessageW(new IntPtr(-1), WM_APPCOMMAND, IntPtr.Zero, new IntPtr(APPCOMMAND_VOLUME_MUTE));
		}
		catch(Exception e)
		{
			UnityEngine.Debug.Log("[VOLUME] Could not unmute on Windows: " + e.Message);
		}
	}
	#endif
}
