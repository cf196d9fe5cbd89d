/*
 * Starts a check of the online toy code database at startup, using the configured index URL. When
 * the check starts, the object persists across scene loads. Update then polls the status each
 * frame until neither a check nor a download is in progress. At that point it logs success, the
 * error, or that the database is already up to date, and then destroys itself.
 */
using UnityEngine;
using Toys;

public class ToyDatabaseOnlineUpdater : MonoBehaviour {

    [SerializeField]
    private string  indexUrl    = "https://toy-database.example/index.json";

	// Use this for initialization
	void Start () 
    {
        UpdateDatabase();	
	}
	
	// Update is called once per frame
	void Update () 
    {
        // The status must be refreshed before the flags below are read in this frame.
        OnlineToyDatabase.UpdateStatus();

        if ( !OnlineToyDatabase.IsCheckingForUpdates && !OnlineToyDatabase.IsDownloading )
        { 
            // Success is tested before the error, and no error means the database was already
            // current.
            if ( OnlineToyDatabase.SuccessfulDownload )
            {
                Debug.Log( "Successfully updated the toy code database." );
            }
            else if(OnlineToyDatabase.DownloadError != null)
            {
                Debug.LogError( string.Format( "Failed to download toy code database update: {0}", OnlineToyDatabase.DownloadError ) );
            }
            else
            {
                Debug.Log( "The toy code database is already up to date." );
            }

            Destroy(gameObject);
        }
	}

    private void UpdateDatabase()
    {
        OnlineToyDatabase.IndexUrl = indexUrl;

        if ( OnlineToyDatabase.CheckForUpdates() )
        {
            Debug.Log( "Checking for updates to toy code database..." );
            DontDestroyOnLoad(this);
        }
        else
        {
            Debug.LogError( "Unable to start checking for toy code database updates because an internet connection is not available." );
        }
    }
}
