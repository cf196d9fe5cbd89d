/*
 * Drives one row of the Bluetooth device list. It shows a device's type, address, connection
 * status and low-battery status, and it forwards the auto-connect toggle through onEnableToggle.
 * The owner pushes data in through SetDeviceType, DeviceAddressText and SetDeviceState. The row
 * calls onRequestState every updateEntryStateFrequency seconds so the owner can push fresh state.
 * SetConnecting puts the row into a pending state that shows a spinner until a connected state
 * arrives or connectingTimeout seconds pass.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace RenroFen.Components
{
	[AddComponentMenu("RenroFen/UI/BLE Device Entry")]
	internal class BLEDeviceEntry : MonoBehaviour
	{
		// various UI elements
		[SerializeField] private UnityEngine.UI.Image deviceIcon;
		[SerializeField] private Text deviceTypeText;

		[SerializeField] private Text deviceAddressText;
		[SerializeField] private Image deviceConnectedStatusIcon;
		[SerializeField] private Image deviceDisconnectedStatusIcon;

		[SerializeField] private GameObject lowBatteryWarning;
		[SerializeField] private GameObject pendingConnectSpinner;

		// toggle switch that controls whether device should be auto-connected or not
		[SerializeField] private Toggle deviceEnabledToggle;

		// sprites used for setting device type icon
		[SerializeField] private Sprite unknownDeviceSprite;
		[SerializeField] private Sprite penDeviceSprite;
		[SerializeField] private Sprite readerDeviceSprite;

		/// <summary>
		/// Seconds between onRequestState calls; with 0.25 the owner refreshes the row about four
		/// times a second.
		/// </summary>
		[SerializeField] float updateEntryStateFrequency = 0.25f;
		/// <summary>
		/// Seconds a pending connection may show the spinner before Update gives up, clears the
		/// pending state and asks for state again.
		/// </summary>
		[SerializeField] int connectingTimeout = 10;
		bool connecting = false;
		float connectingTimer = 0.0f;

		float updateStateTimer = 0;

		// callback triggered when auto-connect toggle is pressed.
		public Action<bool> onEnableToggle;
		public Action<BLEDeviceEntry> onRequestState;

		public string DeviceAddressText { 
			get 
			{ 
				string result = "";
				if( deviceAddressText != null )
				{
					result = deviceAddressText.text;
				}
				return result;
			} 

			set 
			{ 
				if( deviceAddressText != null )
				{
					deviceAddressText.text = value;
				}
			}
		}

		/// <summary>
		/// Writes isOn only when it differs, then reports the state to onEnableToggle whether or
		/// not it changed.
		/// </summary>
		public void EnableDeviceToggle( bool state )
		{
			if( deviceEnabledToggle != null && deviceEnabledToggle.isOn != state )
			{
				deviceEnabledToggle.isOn = state;
			}
			if( onEnableToggle != null ) { onEnableToggle( state ); }
		}

		public void SetDeviceType( BLEDeviceType type )
		{
			Sprite sprite = null;
			string text = "";
			switch( type )
			{
			case BLEDeviceType.RalvonexPen:
				sprite = penDeviceSprite;
				text = "Ralvonex Magic Pen";
				break;
			case BLEDeviceType.RalvonexReader:
				sprite = readerDeviceSprite;
				text = "Ralvonex Magic Reader";
				break;
			default:
				sprite = unknownDeviceSprite;
				text = "Unknown Device";
				break;
			}

			deviceTypeText.text = text;
			deviceIcon.sprite = sprite;
		}

		/// <summary>
		/// While the row is connecting and the device is not yet connected, only the spinner shows
		/// and both status icons stay hidden. A connected report ends the pending state. For
		/// example, SetConnecting then SetDeviceState(false, x) shows the spinner, and a later
		/// SetDeviceState(true, true) hides it and shows the connected icon with the battery
		/// warning.
		/// </summary>
		public void SetDeviceState( bool connected, bool lowBattery )
		{
			if( connected )
			{
				lowBatteryWarning.SetActive( lowBattery );
				if( connecting )
				{
					connectingTimer = 0;
					pendingConnectSpinner.SetActive( false );
					connecting = false;
				}
			}
			else if( !connecting )
			{
				lowBatteryWarning.SetActive( false );
				pendingConnectSpinner.SetActive( false );
			}
			else
			{
				pendingConnectSpinner.SetActive( true );
				lowBatteryWarning.SetActive( false );
			}

			bool notConnecting = !connecting;

			deviceDisconnectedStatusIcon.gameObject.SetActive( notConnecting && !connected );
			deviceConnectedStatusIcon.gameObject.SetActive( notConnecting ? connected : false );
		}

		public void SetConnecting()
		{
			connecting = true;
			connectingTimer = 0;
		}

        // Update is called once per frame
        void Update()
		{
			updateStateTimer -= Time.deltaTime;
			if( updateStateTimer <= 0 )
			{
				updateStateTimer = updateEntryStateFrequency;
				if( onRequestState != null ) { onRequestState( this ); }
			}
			if( connecting )
			{
				connectingTimer += Time.deltaTime;
				if( connectingTimer >= connectingTimeout )
				{
					pendingConnectSpinner.SetActive( false );
					connectingTimer = 0;
					connecting = false;
					if( onRequestState != null ) { onRequestState( this ); }
				}
			}
        }
    }
}
