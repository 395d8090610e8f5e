/*
 * Plain data record for one inventory entry: uid, id, name and count.
 */
using UnityEngine;

public class InventoryItem {

	public string uid;
	public int count;
	public string name;
	public int id;
}
