/*
 * Declares CustomFoodButton, a subclass of FoodButton that adds no members or behaviour of its
 * own.
 */
using UnityEngine;

public class CustomFoodButton : FoodButton
{
}
