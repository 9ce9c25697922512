using UnityEngine;

public class Character : MonoBehaviour
{
	public CharacterComponents Components { get; private set; }

	private void Awake()
	{
		Components = new CharacterComponents(this);
	}

	public class CharacterComponents
	{
		public readonly Health Health;

		public CharacterComponents(Character character)
		{
			Health = character.GetComponent<Health>();
		}
	}
}
