/*
 * Barrel that gives its bonus reward the first time a zombie-tagged object hits or enters it.
 * After that it stops moving, turns its colliders and trigger off and sends OnUnlocked. Its
 * rigidbody stays kinematic from OnCreate until OnAwake hands it over to physics.
 */
using UnityEngine;

[SerializeInEditor(null, true, true)]
public class BonusBarrelBehaviour : PropBehaviour
{
    [SerializeField]
    private BonusReward bonusReward;

    [SerializeField]
    private Rigidbody2D body;

    [SerializeField]
    private Collider2D[] colliders;
    
    [SerializeField]
    private Collider2D trigger;

    [HideInInspector]
    [SerializeInEditor]
    public Framework.Events.SignalSender OnUnlocked;

    private BonusBarrelAnimationController animator;

    private bool rewarded;

    public BonusReward BonusReward
    {
        get
        {
            return bonusReward;
        }
    }

    protected override void OnCreate()
    {
        base.OnCreate();

        animator = AnimationController as BonusBarrelAnimationController;
        body.isKinematic = true;
    }

    protected override void OnAwake()
    {
        base.OnAwake();

        body.isKinematic = false;
    }

    public void Reward()
    {
        // Both the collision and the trigger callbacks can call this, so the flag makes the reward
        // run only once.
        if (rewarded)
        {
            return;
        }

        animator.Reward();

        // Clearing velocity, making the body kinematic and zeroing gravity keeps the barrel where
        // it was hit.
        body.ResetVelocity();
        body.isKinematic = true;
        body.gravityScale = 0;

        for (int i = 0; i < colliders.Length; i++)
        {
            colliders[i].enabled = false;
        }

        // The trigger is turned off as well, so it receives no further OnTriggerEnter2D calls.
        trigger.enabled = false;

        bonusReward.GiveReward();
        OnUnlocked.Send();

        rewarded = true;
    }

    public void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.HasAnyTags(Tag.Zombie))
        {
            Reward();
        }
    }

    public void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.HasAnyTags(Tag.Zombie))
        {
            Reward();
        }
    }
}
