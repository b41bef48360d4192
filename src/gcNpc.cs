/*
 * Adds no behaviour of its own; everything comes from gcChar, like gcHero.
 */
using UnityEngine;
using mitevex;

public class gcNpc : gcChar
{
	public gcNpc()
	{
	}
}
