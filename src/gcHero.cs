/*
 * Adds no behaviour of its own; gcChar supplies movement, combat and animation.
 */
using UnityEngine;
using mitevex;

public class gcHero : gcChar
{
	public gcHero()
	{
	}
}
