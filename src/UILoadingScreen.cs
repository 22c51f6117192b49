/*
 * A UIState with no added behaviour, giving loading screens their own component type.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILoadingScreen : UIState 
{
}
