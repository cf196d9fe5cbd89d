/*
 * Registers the assigned Nemie and word databases with NemieSystem when the component awakes.
 */
using UnityEngine;

public class DatabaseLoader : MonoBehaviour
{
    public NemieDatabase nemieDB;
    public WordDatabaseHub wordHub;

    private void Awake()
    {
        NemieSystem.UseDatabase(this.nemieDB);
        NemieSystem.UseDatabase(this.wordHub);
    }
}
