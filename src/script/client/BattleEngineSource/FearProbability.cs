/*
 * Serializable wrapper that holds a single float probability for fear.
 */
using System;

[Serializable] 
public struct FearProbability
{
	public float prob;
}
