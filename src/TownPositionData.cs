/*
 * An asset that holds position lists for areas and medal objects.
 */
using UnityEngine;

public class TownPositionData : ScriptableObject
{
    public TownUtility.PosData[] areaPosition;
    public TownUtility.PosData[] medalObject;
}
