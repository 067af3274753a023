/*
 * Asset grouping the data assets for a room's id, host id and player ids.
 */
using UnityEngine;

[CreateAssetMenu]
public class RoomData_Reference : ScriptableObject
{
    public Int_Data roomId;
    public Int_Data hostId;
    public IntList_data playerIds;

}
