/*
 * A component whose Start has an empty body, so attaching it has no runtime effect.
 */
using UnityEngine;

public class AutoTechSupporter : MonoBehaviour
{
	void Start()
	{
	
	}
}
