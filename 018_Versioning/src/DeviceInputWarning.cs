/*
 * Shows a warning window while no BLE device reports itself connected, and hides it once one does.
 * Device events, NFC reader updates, COM messages on the NFC channel, and changes to two script
 * variables only set a dirty flag. The next Update consumes that flag with one call to
 * UpdateDeviceState, which then calls Show or Hide. On platforms other than iPhone and Android,
 * Awake switches two configurable sets of objects on and off. OnRestartButtonPress broadcasts a
 * teleport message on a script channel.
 */
using UnityEngine;
using CytaZa;
using RenroFen;
using CalmCentral;
using Nfc;
using System;

public class DeviceInputWarning : MonoBehaviour, IComChannelListener
{
	private const string		COM_USER_NAME		= "BST_DEVICE_WARNING";
	private const string		NFC_CHANNEL_NAME	= "NFC";
	private const string		HelperModuleGUID 	= "96cc2767deb96094bace2cbafee5a0df";

	public GameObject window;
	public GameObject[] enableOnNonMobile;
	public GameObject[] disableOnNonMobile;

	/// <summary>
	/// Set only by UpdateDeviceState; Show reads it and refuses to open the window while a device
	/// is connected.
	/// </summary>
	private bool				hasAnyDeviceConnected;
	/// <summary>
	/// Dirty flag: set by event handlers and variable changes, and cleared by Update just before it
	/// refreshes the state.
	/// </summary>
	private bool 				timeToUpdate;
	private ComUser				user;
	
	private ScriptLibrary		helperFuncLibrary;
	private ScriptVariable<int> storyIndexVar;
	/// <summary>
	/// Last values seen, compared each frame so only a change triggers a refresh; both start at
	/// their defaults (0 and false).
	/// </summary>
	private int 				lastStoryIndex;
	
	private Script 				disableTouchScript;
	private ScriptVariable<bool> touchAllowedVar;
	private bool 				lastAllowedValue;

	void Awake ()
	{
		// register for COM Channels (so we know when Nfc detects a device)
		user = Communicator.RegisterUser( COM_USER_NAME, this );

		// If registration returns null, the NFC channel is not listened to, and OnDestroy skips
		// unregistering.
		if (user != null)
		{
			Communicator.ListenToChannel( user, NFC_CHANNEL_NAME );
		}

		// toggle non-mobile platform ui
		if (Application.platform != RuntimePlatform.IPhonePlayer && Application.platform != RuntimePlatform.Android)
		{
			for (int i = 0; i < enableOnNonMobile.Length; i++)
			{
				enableOnNonMobile[i].SetActive(true);
			}

			for (int i = 0; i < disableOnNonMobile.Length; i++)
			{
				disableOnNonMobile[i].SetActive(false);
			}
		}

		if (UnityEngine.Debug.isDebugBuild)
		{
			// don't show this in debug
			gameObject.SetActive(false);
		}
	}

	void OnDestroy ()
	{
		// unregister
		if (user != null)
		{
			Communicator.UnregisterUser( user );
		}
	}

	void OnEnable()
	{
		// Handlers are added here and removed in OnDisable, so enabling the object again does not
		// attach them twice.
		BLE.DeviceDetected += BLE_DeviceDetected;
		BLE.DeviceRemoved += BLE_DeviceRemoved;
		BLE.DeviceConnected += BLE_DeviceConnected;
		BLE.DeviceDisconnected += BLE_DeviceDisconnected;
		
		Nfc.Nfc.ReadersUpdated += Nfc_ReadersUpdated;
		
		FindStoryIndexVariable();
		// Refreshes at once on enable instead of waiting for the first event.
		UpdateDeviceState();
	}

	void OnDisable()
	{
		BLE.DeviceDetected -= BLE_DeviceDetected;
		BLE.DeviceRemoved -= BLE_DeviceRemoved;
		BLE.DeviceConnected -= BLE_DeviceConnected;
		BLE.DeviceDisconnected -= BLE_DeviceDisconnected;
		
		Nfc.Nfc.ReadersUpdated -= Nfc_ReadersUpdated;
	}
	
	void Update()
	{
		// The finders assign only on success, so the lookups are retried every frame until the
		// variables exist.
		if (storyIndexVar == null)
		{
			FindStoryIndexVariable();
		}
		
		if (touchAllowedVar == null)
		{
			FindTouchAllowedVariable();
		}
		
		// Example: if currentStory goes from 0 to 2, lastStoryIndex becomes 2 and this frame runs
		// one refresh.
		if (storyIndexVar != null && storyIndexVar.Value != lastStoryIndex)
		{
			lastStoryIndex = storyIndexVar.Value;
			timeToUpdate = true;
		}
		
		if (touchAllowedVar != null && touchAllowedVar.Value != lastAllowedValue)
		{
			lastAllowedValue = touchAllowedVar.Value;
			timeToUpdate = true;
		}
		
		if (timeToUpdate)
		{
			timeToUpdate = false;
			UpdateDeviceState();
		}
		
		// While the window is open, the cursor is forced visible every frame.
		if (window.activeSelf && !Screen.showCursor)
		{
			Screen.showCursor = true;
		}
	}

	void Show ()
	{
		if (!hasAnyDeviceConnected)
		{
			if (!window.activeSelf)
			{
				window.SetActive(true);
			}

			Screen.showCursor = true;
		}
	}

	void Hide ()
	{
		if (window.activeSelf)
		{
			window.SetActive(false);
		}

		// The cursor is hidden only outside debug builds.
		if (!UnityEngine.Debug.isDebugBuild)
		{
			Screen.showCursor = false;
		}
	}

	public void UpdateDeviceState ()
	{
		// Recomputed from scratch on each call; a device listed by BLE counts only if IsConnected
		// is true.
		hasAnyDeviceConnected = false;
		
		if ( !hasAnyDeviceConnected )
		{
			//check tilt is connected
			BLEDevice[] devices = RenroFen.BLE.GetDeviceList();
			
			if ( devices != null )
			{
				for ( int i = 0; i < devices.Length; ++i )
				{
					if (devices[i].IsConnected)
					{
						hasAnyDeviceConnected = true; 
						break;
					}
				}
			}
		}

		// With a connected device the window is hidden; otherwise Show is called.
		if ( hasAnyDeviceConnected )
		{
			Hide();
		}
		else 
		{
			bool showWarning = false;

			if (showWarning == false)
			{
				Show();
			}
			else
			{
				Hide();
			}
		}
	}

	void FindStoryIndexVariable()
	{
		if (helperFuncLibrary == null)
		{
			// The library is looked up by the fixed GUID and cached after the first success.
			helperFuncLibrary = ScriptManager.FindLibrary(new Guid(HelperModuleGUID));
		}
		
		if (helperFuncLibrary != null && storyIndexVar == null)
		{
			ScriptVariable<int> newVar = helperFuncLibrary.FindVariable<int>("currentStory");
			if (newVar != null)
			{
				storyIndexVar = newVar;
			}
		}
	}
	
	void FindTouchAllowedVariable()
	{
		if (disableTouchScript == null)
		{
			disableTouchScript = Script.FindScriptByName("ScriptActivator_DisableTouch", true);
		}

		if (disableTouchScript != null && touchAllowedVar == null)
		{
			Debug.Log("Found script, looking for variable!");
			ScriptVariable<bool> newVar = disableTouchScript.FindVariable<bool>("touchAllowed");
			if (newVar != null)
			{
				Debug.Log("Found variable!");
				touchAllowedVar = newVar;
			}
		}
	}
	
	/// <summary>
	/// Handlers only set the flag, so several events in one frame lead to a single refresh in the
	/// next Update.
	/// </summary>
	void BLE_DeviceDetected(BLEDevice device)
	{	
		timeToUpdate = true;
	}

	void BLE_DeviceRemoved(BLEDevice device)
	{
		timeToUpdate = true;
	}

	void BLE_DeviceConnected(BLEDevice device)
	{
		timeToUpdate = true;
	}
	
	void BLE_DeviceDisconnected(BLEDevice device)
	{
		timeToUpdate = true;
	}

	void Nfc_ReadersUpdated()
	{
		timeToUpdate = true;
	}

	/// <summary>
	/// Message contents are ignored; any message on a listened channel just requests a refresh.
	/// </summary>
	public void OnComMessageReceived(ComChannel channel, ComUser sender, int messageID, object[] args)
	{
		timeToUpdate = true;
	}
	
	public void OnComMessageReceived(ComChannel channel, ComUser sender, string messageName, object[] args)
	{
		timeToUpdate = true;
	}
	
	public void OnRestartButtonPress()
	{
		//teleport channel
		ScriptChannel teleportChannel = ScriptChannel.FindOrCreate("teleport_channel");
		if (teleportChannel != null)
		{
			object[] messageParams = { 0, true };
			teleportChannel.Broadcast("SetTeleportTo", messageParams);
		}
	}
}
