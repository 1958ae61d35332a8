/*
 * Converts Animator state and parameter names into integer hash IDs once, when each class is first
 * used, so callers can pass ints rather than strings to Animator calls. AnimationHashes holds one
 * hash per name. MultiAnimationHashes groups the directional variants of an action as (right, up,
 * down) tuples, plus two single hashes, and a caller chooses the element that matches its facing.
 * Animator.StringToHash gives the same int for the same string, so fields built from the same name
 * hold equal values in both classes.
 */
using UnityEngine;

namespace app
{
    public static class AnimationHashes
    {
        /// <summary>
        /// Each name must match the animator's state or parameter name exactly, including case,
        /// because only the hash is compared.
        /// </summary>
        public static readonly int Appear = Animator.StringToHash("Appear");
        public static readonly int Hide = Animator.StringToHash("Hide");

        public static readonly int Wait = Animator.StringToHash("Wait");

        public static readonly int Damage = Animator.StringToHash("Damage");

        public static readonly int Die = Animator.StringToHash("Die");

        public static readonly int Run = Animator.StringToHash("Run");
        /// <summary>
        /// RunD and RunR hash the same strings as MultiAnimationHashes.Run.down and .right, so they
        /// hold equal ints.
        /// </summary>
        public static readonly int RunD = Animator.StringToHash("RunD");
        public static readonly int RunR = Animator.StringToHash("RunR");

        /// <summary>
        /// A jump plays in three phases: a start, a loop that can repeat, and an end.
        /// </summary>
        public static readonly int JumpStart = Animator.StringToHash("JumpStart");
        public static readonly int JumpLoop = Animator.StringToHash("JumpLoop");
        public static readonly int JumpEnd = Animator.StringToHash("JumpEnd");

        /// <summary>
        /// Letters A to E each have a base, Start and End hash; R has only a base hash, which
        /// equals MultiAnimationHashes.Attack.right.
        /// </summary>
        public static readonly int Attack = Animator.StringToHash("Attack");
        public static readonly int AttackA = Animator.StringToHash("AttackA");
        public static readonly int AttackB = Animator.StringToHash("AttackB");
        public static readonly int AttackC = Animator.StringToHash("AttackC");
        public static readonly int AttackD = Animator.StringToHash("AttackD");
       
        public static readonly int AttackE = Animator.StringToHash("AttackE");
        public static readonly int AttackR = Animator.StringToHash("AttackR");
        /// <summary>
        /// The generic AttackStart and AttackEnd have no letter and sit beside the lettered
        /// versions.
        /// </summary>
        public static readonly int AttackStart = Animator.StringToHash("AttackStart");
        public static readonly int AttackAStart = Animator.StringToHash("AttackAStart");
        public static readonly int AttackBStart = Animator.StringToHash("AttackBStart");
        public static readonly int AttackCStart = Animator.StringToHash("AttackCStart");
        public static readonly int AttackDStart = Animator.StringToHash("AttackDStart");
        public static readonly int AttackEStart = Animator.StringToHash("AttackEStart");
        public static readonly int AttackEnd = Animator.StringToHash("AttackEnd");
        public static readonly int AttackAEnd = Animator.StringToHash("AttackAEnd");
        public static readonly int AttackBEnd = Animator.StringToHash("AttackBEnd");
        public static readonly int AttackCEnd = Animator.StringToHash("AttackCEnd");
        public static readonly int AttackDEnd = Animator.StringToHash("AttackDEnd");
        public static readonly int AttackEEnd = Animator.StringToHash("AttackEEnd");
    }
    public static class MultiAnimationHashes
    {
        /// <summary>
        /// The element order right, up, down matches the R, U, D suffixes on the hashed names.
        /// </summary>
        public static readonly (int right, int up, int down) Wait = (Animator.StringToHash("WaitR"), Animator.StringToHash("WaitU"), Animator.StringToHash("WaitD"));

        public static readonly (int right, int up, int down) Damage = (Animator.StringToHash("DamageR"), Animator.StringToHash("DamageU"), Animator.StringToHash("DamageD"));

        public static readonly (int right, int up, int down) Run = (Animator.StringToHash("RunR"), Animator.StringToHash("RunU"), Animator.StringToHash("RunD"));

        /// <summary>
        /// These names contain an underscore ("Attack_Wait…"), unlike the other directional names,
        /// and must be spelled that way in the animator.
        /// </summary>
        public static readonly (int right, int up, int down) AttackWait = (Animator.StringToHash("Attack_WaitR"), Animator.StringToHash("Attack_WaitU"), Animator.StringToHash("Attack_WaitD"));
        public static readonly (int right, int up, int down) AttackStart = (Animator.StringToHash("AttackStartR"), Animator.StringToHash("AttackStartU"), Animator.StringToHash("AttackStartD"));
        public static readonly (int right, int up, int down) Attack = (Animator.StringToHash("AttackR"), Animator.StringToHash("AttackU"), Animator.StringToHash("AttackD"));
        public static readonly (int right, int up, int down) AttackEnd = (Animator.StringToHash("AttackEndR"), Animator.StringToHash("AttackEndU"), Animator.StringToHash("AttackEndD"));

        public static readonly (int right, int up, int down) Hide = (Animator.StringToHash("HideR"), Animator.StringToHash("HideU"), Animator.StringToHash("HideD"));
        public static readonly (int right, int up, int down) Appear = (Animator.StringToHash("AppearR"), Animator.StringToHash("AppearU"), Animator.StringToHash("AppearD"));
        public static readonly (int right, int up, int down) Dodge = (Animator.StringToHash("DodgeR"), Animator.StringToHash("DodgeU"), Animator.StringToHash("DodgeD"));

        public static readonly (int right, int up, int down) Jump = (Animator.StringToHash("JumpR"), Animator.StringToHash("JumpU"), Animator.StringToHash("JumpD"));
        public static readonly (int right, int up, int down) JumpWait = (Animator.StringToHash("Jump_WaitR"), Animator.StringToHash("Jump_WaitU"), Animator.StringToHash("Jump_WaitD"));

        /// <summary>
        /// AttackS hashes plain "Attack", which gives the same int as AnimationHashes.Attack;
        /// AttackWaitS is the version of AttackWait without a direction.
        /// </summary>
        public static readonly int AttackS = Animator.StringToHash("Attack");
        public static readonly int AttackWaitS = Animator.StringToHash("Attack_Wait");
    }
}
