using UnityEngine;

/// <summary>
/// Sits on a fruit tree's collider, with the hanging fruit (Food of type HANGING) as its children;
/// a sprinting mother bashes the tree and Release drops the fruit.
/// </summary>
public class TreeHangingFruit : MonoBehaviour
{
	/// <summary>
	/// Dropped fruit is unparented, so a second bash finds none left to drop.
	/// </summary>
	public void Release()
	{
		foreach (Food f in GetComponentsInChildren<Food>())
		{
			if (f._type == Food.FoodType.HANGING)
			{
				f.DropFromTree();
			}
		}
	}
}
