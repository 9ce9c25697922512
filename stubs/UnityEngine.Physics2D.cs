// Stand-in for UnityEngine's 2D physics types. There is no physics: they hold data, and the host delivers
// OnCollisionEnter2D and OnTriggerEnter2D by calling them, as the engine would.
namespace UnityEngine
{
	public class PhysicsMaterial2D : Object
	{
	}

	public class Collider2D : Behaviour
	{
		public PhysicsMaterial2D sharedMaterial;
	}

	public class BoxCollider2D : Collider2D
	{
	}

	public class Rigidbody2D : Component
	{
		public bool isKinematic;
		public float gravityScale = 1;
		public Vector2 velocity;
		public float angularVelocity;
		public float mass = 1;

		public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
		{
			velocity += force * ((mode == ForceMode2D.Impulse ? 1 : Time.deltaTime) / mass);
		}
	}

	public enum ForceMode2D
	{
		Force,
		Impulse
	}

	public struct ContactPoint2D
	{
		public Vector2 point;
	}

	public class Collision2D
	{
		private readonly ContactPoint2D[] contacts;

		public Collision2D(Collider2D collider, params ContactPoint2D[] contacts)
		{
			this.collider = collider;
			this.contacts = contacts;
		}

		public Collider2D collider { get; private set; }

		public Vector2 relativeVelocity { get; set; }

		public GameObject gameObject
		{
			get { return collider.gameObject; }
		}

		public int GetContacts(ContactPoint2D[] results)
		{
			int count = System.Math.Min(results.Length, contacts.Length);
			System.Array.Copy(contacts, results, count);
			return count;
		}
	}
}
