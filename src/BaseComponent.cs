/*
 * The base for game components. Awake runs OnCreate, then saves a snapshot of the component, then
 * runs OnAwake, so references set in OnCreate exist before the snapshot is taken. Reset hands that
 * snapshot back to this component or to another one that is given. The base snapshot keeps only
 * the enabled flag. TReset must match the type that Save returned, or the cast throws.
 */
using UnityEngine;

public abstract class BaseComponent : MonoBehaviour
{
	private IResetComponent<BaseComponent> savedState;

	public static bool ApplicationClosing { get; private set; }

	private void Awake()
	{
		OnCreate();
		savedState = Save();
		OnAwake();
	}

	private void OnApplicationQuit()
	{
		ApplicationClosing = true;
	}

	protected virtual void OnCreate()
	{
	}

	protected virtual void OnAwake()
	{
	}

	public virtual IResetComponent<BaseComponent> Save()
	{
		var resetComponent = new ResetBaseComponent();
		resetComponent.Save(this);

		return resetComponent;
	}

	public void Reset<TReset, T>(T component = null) where TReset : IResetComponent<T> where T : BaseComponent
	{
		((TReset)savedState).Reset(component ?? (T)this);
	}

	public interface IResetComponent<T>
	{
		void Save(T component);

		void Reset(T component);
	}

	public class ResetBaseComponent : IResetComponent<BaseComponent>
	{
		private bool enabled;

		public void Save(BaseComponent component)
		{
			enabled = component.enabled;
		}

		public void Reset(BaseComponent component)
		{
			component.enabled = enabled;
		}
	}
}
