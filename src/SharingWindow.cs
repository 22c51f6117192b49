/*
 * A UIState window that adds no behaviour; its Start is empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class SharingWindow : UIState 
{
	void Start()
	{
		
	}
}
