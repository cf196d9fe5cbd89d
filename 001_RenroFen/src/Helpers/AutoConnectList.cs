/*
 * Keeps the persisted set of device addresses that should connect automatically, and periodically
 * tries to connect them. The list is loaded once in the constructor and rewritten to storage on
 * every AddDevice or RemoveDevice call. Update counts down a timer; when it expires, every listed
 * device that is neither connected nor connecting gets a connect call, and onConnectAttempt is
 * raised for each.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace RenroFen.Helpers
{
	class AutoConnectList
	{
		List<string> autoConnectList = new List<string>();
		/// <summary>
		/// Starts at 0, so the first Update makes an attempt at once; after that, attempts come
		/// every autoConnectFrequency seconds, 15 by default.
		/// </summary>
		float autoConnectTimer = 0;
		float autoConnectFrequency = 15;

		public float AutoConnectFrequency { get { return autoConnectFrequency; } set { autoConnectFrequency = value; } }

		public Action<BLEDevice> onConnectAttempt;
		
		public AutoConnectList()
		{
			// load other devices from saved value
			string autoList = PersistentStorage.GetStoredValue( "autoConnectList" );
			if( !string.IsNullOrEmpty( autoList ) )
			{
				autoConnectList = DeserializeList( autoList );
			}
		}

		public void AddDevice( string address )
		{
			// add to list for auto connection, store
			if( !autoConnectList.Contains( address ) )
			{
				autoConnectList.Add( address );
			}

			string autoList = SerializeDeviceList( autoConnectList );
			PersistentStorage.StoreValue( "autoConnectList", autoList );
		}

		public void RemoveDevice( string address )
		{
			// remove to list for auto connection, store
			if( autoConnectList.Contains( address ) )
			{
				autoConnectList.Remove( address );
			}

			string autoList = SerializeDeviceList( autoConnectList );
			PersistentStorage.StoreValue( "autoConnectList", autoList );
		}

		public bool HasDevice( string address )
		{
			return autoConnectList.Contains( address );
		}

		public void Update( float dt )
		{
			autoConnectTimer -= dt;
			if( autoConnectTimer <= 0 )
			{
				UpdateAutoConnect();
				autoConnectTimer = autoConnectFrequency;
			}
		}

		void UpdateAutoConnect()
		{
			BLEDevice[] devices = BLE.GetDeviceList();

			foreach( var device in devices )
			{
				bool autoConnect = autoConnectList.Contains( device.Address );
				// connect to devices in list
				if( !device.IsConnected && !device.IsConnecting )
				{
					if( autoConnect )
					{
						device.Connect();
						if( onConnectAttempt != null )
						{
							onConnectAttempt( device );
						}
					}
				}
			}
		}

        /// <summary>
        /// Writes each address followed by a newline, so two addresses A and B become "A", newline,
        /// "B", newline.
        /// </summary>
        string SerializeDeviceList( List<string> list )
		{
			StringBuilder sb = new StringBuilder();
			foreach( var device in list )
			{
				sb.Append( string.Format("{0}\n", device) );
			}
			return sb.ToString();
		}

        List<string> DeserializeList( string data )
		{
			// Splits the stored text back into entries at each newline character.
			string[] split = data.Split( new char[]{ '\n' } );
			List<string> list = new List<string>( split.Length );
			foreach( var s in split )
			{
				list.Add( s );
			}
			return list;
		}
	}
}
