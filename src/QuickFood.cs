/// <summary>
/// A FoodButton that adds no behaviour of its own.
/// </summary>
public class QuickFood : FoodButton
{

}
