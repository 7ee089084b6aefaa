/*
 * Turns named groups of behaviours and animations on or off together: EnableSet enables every
 * listed component and enables and plays every listed Animation, while DisableSet only disables
 * them.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnimationTrigger : MonoBehaviour 
{
	[SerializeField]
	List<Set> Sets;

	[System.Serializable]
	public class Set
	{
		[SerializeField]
		public string Name;

		[SerializeField]
		public List<MonoBehaviour> Components;
		
		[SerializeField]
		public List<Animation> Animations;
	}

	public void EnableSet(string name)
	{
		Set set = FindSet(name);
		if(set != null)
		{
			foreach(MonoBehaviour com in set.Components)
			{
				com.enabled = true;
			}
			
			foreach(Animation anim in set.Animations)
			{
				anim.enabled = true;
				anim.Play();
			}
		}
	}

	public void DisableSet(string name)
	{
		Set set = FindSet(name);
		if(set != null)
		{
			foreach(MonoBehaviour com in set.Components)
			{
				com.enabled = false;
			}
			
			foreach(Animation anim in set.Animations)
			{
				anim.enabled = false;
			}
		}
	}

	/// <summary>
	/// Linear search that returns the first set whose Name matches exactly, or null, so an unknown
	/// name makes EnableSet and DisableSet do nothing.
	/// </summary>
	Set FindSet(string name)
	{
		foreach(Set set in Sets)
		{
			if(set.Name == name)
			{
				return set;
			}
		}
		return null;
	}
}
