/*
 * Declares an empty MonoBehaviour component with only a parameterless constructor.
 */
using UnityEngine;

public class ABGameDataLoader : MonoBehaviour
{
	public ABGameDataLoader(){}
}
