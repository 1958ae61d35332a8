/*
 * Builds per-frame movement, guard and action input from the keyboard, a gamepad, a touch drag and
 * an on-screen Joystick, and exposes it as read-only flags. Update resets the movement state,
 * folds the arrow keys into a Key bit set and a direction, and then layers touch-drag guard logic,
 * button guard logic, the joystick angle and the analog axes on top. Later sources overwrite the
 * direction set by earlier ones. Trigger flags raised in Update or by the public set methods stay
 * true until LateUpdate clears them. Arts input counts only while the matching owned flag is set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace app
{
/// <summary>
/// フィールド用入力
/// </summary>
public partial class AppInput : Singleton<AppInput> {

    public static void setup()
    {
    }

    /// <summary>
    /// 入力値
    /// </summary>
    public bool isMoveInput { get; private set; }

    /// <summary>
    /// バーチャルスティックで入力した
    /// </summary>
    public bool isMoved { get; private set; }

    /// <summary>
    /// 決定フラグ
    /// </summary>
    public bool isSubmitFlg { get; private set; }

    /// <summary>
    /// ガードボタン
    /// </summary>
    public bool isGuard { get; private set; }

    /// <summary>
    /// ガードボタン（Trigger）
    /// </summary>
    public bool isGuardTrigger { get; private set; }

    /// <summary>
    /// ポーションボタン
    /// </summary>
    public bool isPortionTrigger { get; private set; }

    /// <summary>
    /// ノーマルAボタン
    /// </summary>
    public bool isAttackATrigger { get; private set; }

    /// <summary>
    /// 特殊Aボタン
    /// </summary>   
    public bool isAttackBTrigger { get; private set; }

    /// <summary>
    /// スキルAボタン
    /// </summary>
    public bool isArtsATrigger { get; private set; }

    /// <summary>
    /// スキルBボタン
    /// </summary>
    public bool isArtsBTrigger { get; private set; }

    /// <summary>
    /// Sコンボボタン
    /// </summary>
    public bool isAttackAOn { get; private set; }

    /// <summary>
    /// Mコンボボタン
    /// </summary>
    public bool isAttackBOn { get; private set; }

    /// <summary>
    /// Sスキルボタン
    /// </summary>
    public bool isArtsAOn { get; private set; }

    /// <summary>
    /// Mスキルボタン
    /// </summary>
    public bool isArtsBOn { get; private set; }

    public void setAttackA(bool flag)
    {
        isAttackAOn = flag;
    }
    public void setAttackB(bool flag)
    {
        isAttackBOn = flag;
    }
    /// <summary>
    /// Unlike the attack setters, a request to turn an arts flag on is ignored while that arts is
    /// not owned, and the flag is forced off instead; setArtsB keeps the same rule.
    /// </summary>
    public void setArtsA(bool flag)
    {
        if (isArtsAOwned)
        {
            isArtsAOn = flag;
        }
        else
        {
            isArtsAOn = false;
        }
    }
    public void setArtsB(bool flag)
    {
        if (isArtsBOwned)
        {
            isArtsBOn = flag;
        }
        else
        {
            isArtsBOn = false;
        }
    }

    /// <summary>
    /// ガードボタン入力フラグ
    /// </summary>
    bool guardButtonOn { get; set; }

    /// <summary>
    /// ガードボタン入力フラグ（前）
    /// </summary>
    bool guardButtonOnOld { get; set; }

    /// <summary>
    /// 入力方向
    /// </summary>
    public float inputDirection { get; private set; }

    /// <summary>
    /// バーチャルスティック
    /// </summary>
    public Joystick joyStick { get; set; }

    //====================================

    /// <summary>
    /// キー入力の種類
    /// </summary>
    [System.Flags]
    enum Key
    {
        None,
        /// <summary>
        /// Each direction is its own bit, so held keys OR together in keyInfo; the diagonal members
        /// are unions of two bits, which keybit matches as a subset.
        /// </summary>
        Left  = 0x0001,
        Right = 0x0002,
        Up    = 0x0004,
        Down  = 0x0008,
        UpLeft    = Up | Left,
        UpRight   = Up | Right,
        DownLeft  = Down | Left,
        DownRight = Down | Right
    }

    /// <summary>
    /// キー入力情報
    /// </summary>
    Key keyInfo { get; set; }

    /// <summary>
    /// キーチェック
    /// </summary>
    /// <param name="code"></param>
    /// <param name="key"></param>
    void checkKey(KeyCode code, Key key)
    {
        if(Input.GetKey(code))
        {
            keyInfo |= key;
        }
    }

    /// <summary>
    /// 判定
    /// </summary>
    /// <param name="key"></param>
    /// <param name="rad"></param>
    /// <returns></returns>
    bool keybit(Key key, float rad)
    {
        // A match needs every bit of key, and extra bits are allowed: with Up, Right and Left
        // held, UpRight matches while DownRight does not. On a match the given angle and
        // isMoveInput are stored as a side effect.
        bool and = (keyInfo & key) == key;
        if(and)
        {
            this.inputDirection = rad;
            this.isMoveInput = true;
        }
        return and;
    }

    void initalize()
    {
        // Clearing here at the start of each Update means movement lasts only while some source
        // re-asserts it in the same frame.
        this.keyInfo = Key.None;
        this.isMoveInput = false;
    }
    
    /// <summary>
    /// 更新
    /// </summary>
    void Update()
    {
        initalize();

        //------------------------------
        // キー入力
        //------------------------------
        checkKey(KeyCode.LeftArrow , Key.Left );
        checkKey(KeyCode.RightArrow, Key.Right);
        checkKey(KeyCode.UpArrow   , Key.Up   );
        checkKey(KeyCode.DownArrow , Key.Down );
        // Diagonals are tried before single directions so that Up plus Right yields the diagonal
        // fraction instead of stopping at Right, and the first match wins. The fractions passed to
        // FloatExtensions.pi rise by quarters counterclockwise from Right at 0, through Up 2/4 and
        // Left 4/4, to Down 6/4. Left and Right held together with nothing else resolve to Right.
        if(!keybit(Key.DownRight, FloatExtensions.pi(7f / 4f)))
            if(!keybit(Key.UpRight  , FloatExtensions.pi(1f / 4f)))
                if(!keybit(Key.UpLeft   , FloatExtensions.pi(3f / 4f)))
                    if(!keybit(Key.DownLeft , FloatExtensions.pi(5f / 4f)))
                        if(!keybit(Key.Right    , 0f))
                            if(!keybit(Key.Up       , FloatExtensions.pi(2f / 4f)))
                                if(!keybit(Key.Left     , FloatExtensions.pi(4f / 4f)))
                                    keybit(Key.Down     , FloatExtensions.pi(6f / 4f));

        //------------------------------
        // タッチパネル入力（ドラッグ）
        // ガードボタン入力チェック
        //------------------------------
        bool isGuardOld = isGuard;
        // isGuardOld holds last frame's isGuard, so the Auto branch raises isGuardTrigger only on
        // the first guarding frame of a drag.
        isGuardTrigger = false;
        isGuard = false;
        if(TouchEventHandler.Instance != null && TouchEventHandler.Instance.IsDragging)
        {
            if(SystemManager.Instance.configuration.guardType == Configuration.GuardType.Auto)
            {
                // isMoved still carries the previous frame's value here, because the stick
                // threshold test comes after this branch. Guard therefore stays on through the
                // frame in which the stick first crosses the threshold, and it ends once a drag
                // has moved.
                if(!isMoved)
                {
                    if(!isGuardOld)
                    {
                        isGuardTrigger = true;
                    }
                    isGuard = true;
                }
            }

            //------------------------------
            // バーチャルスティック押下状態
            //------------------------------
            {
                float f = SystemManager.Instance.configuration.guradArea;
                // The dead zone grows with the configured guradArea: 0.5 gives g = 0.1 and a
                // threshold of 0.2, while -0.5 gives g = -0.05 and a threshold of 0.05. isMoved
                // then latches true until the drag ends.
                float g = f >= 0f ? f * 0.2f : f * 0.1f;
                if(joyStick.Position.magnitude >= (0.1f + g))
                {
                    this.isMoved = true;
                }
            }
        }
        //------------------------------
        // タッチパネル停止
        //------------------------------
        else
        {
            this.isMoved = false;
            isGuard = false;
        }

        //------------------------------
        // ボタン入力ガード
        //------------------------------
        if(SystemManager.Instance.configuration.guardType != Configuration.GuardType.Auto)
        {
            // guardButtonOn comes from setGuard; comparing it with guardButtonOnOld raises
            // isGuardTrigger only on the frame the button goes from off to on, while isGuard stays
            // true for as long as it is held.
            if(guardButtonOn)
            {
                if(!guardButtonOnOld)
                {
                    isGuardTrigger = true;
                }
                guardButtonOnOld = true;
                isGuard = true;
            }
            else
            {
                guardButtonOnOld = false;
            }
        }
        else
        {
            // In Auto mode the button state is dropped, so a button left held when switching to
            // another mode does not produce a stale trigger.
            guardButtonOnOld = false;
            guardButtonOn = false;
        }
        if(guardButtonOn && TouchEventHandler.Instance != null)
        {
            TouchEventHandler.Instance.isMask = true;
        }

        //------------------------------
        // タッチパネル移動中
        //------------------------------
        if(isMoved)
        {
            this.isMoveInput = true;
        }

        //------------------------------
        // バーチャルスティック移動中
        //------------------------------
        if(joyStick != null)
        {
            // Whenever a joystick is assigned, its angle replaces the arrow-key direction every
            // frame, though isMoveInput is not set here.
            this.inputDirection = FloatExtensions.atan2(joyStick.Position);
        }

        float p = Input.GetAxis("Horizontal");
        float q = Input.GetAxis("Vertical");
        // A nonzero Horizontal or Vertical axis counts as movement, and its angle overrides both
        // earlier sources, with Atan2 taking the vertical component first.
        if(p != 0f || q != 0f)
        {
            this.isMoveInput = true;
            this.inputDirection = Mathf.Atan2(q, p);
        }

        //------------------------------
        // ボタン入力
        //------------------------------
        if(Input.GetKeyDown(KeyCode.D) || Input.GetButtonDown("X"))
        {
            this.isAttackATrigger = true;
        }
        if(Input.GetKeyDown(KeyCode.S) || Input.GetButtonDown("A"))
        {
            this.isAttackBTrigger = true;
        }

        //------------------------------
        // ガードボタン入力
        //------------------------------
        {
            //------------------------------
            // ホールド
            //------------------------------
            if(!isGuard)
            {
                // Keyboard or gamepad guard applies only when neither touch mode has already
                // turned guard on, so it cannot switch off a touch guard.
                isGuard = Input.GetKey(KeyCode.LeftShift) || Input.GetButton("LB");
            }

            //------------------------------
            // 押下
            //------------------------------
            if(!isGuardTrigger)
            {
                isGuardTrigger = Input.GetKeyDown(KeyCode.LeftShift) || Input.GetButtonDown("LB");
            }
        }

        //------------------------------
        // ポーションボタン入力
        //------------------------------
        if(Input.GetKeyDown(KeyCode.E) || Input.GetButtonDown("RB"))
        {
            this.isPortionTrigger = true;
        }

        //------------------------------
        // スキルボタン入力
        //------------------------------
        if(this.isArtsAOwned)
        {
            if(Input.GetKeyDown(KeyCode.W) || Input.GetButtonDown("Y"))
            {
                this.isArtsATrigger = true; //アーツA発動
            }
        }
        if(this.isArtsBOwned)
        {
            if(Input.GetKeyDown(KeyCode.A) || Input.GetButtonDown("B"))
            {
                this.isArtsBTrigger = true; //アーツB発動
            }
        }
    }
}

/// <summary>
/// 以下なんちゃって入力チェック
/// </summary>
partial class AppInput {

    /// <summary>
    /// ポーズ
    /// </summary>
    public bool isPause
    {
        get { return false;}
    }

    /// <summary>
    /// マップ切り替え
    /// </summary>
    public bool isMap
    {
        get { return Input.GetButtonDown("SL") || Input.GetKeyDown(KeyCode.Q);}
    }

    /// <summary>
    /// メニュー項目決定
    /// </summary>
    public bool isSubmit
    {
        // Combines the Submit button with isSubmitFlg set by setSubmit, so UI code and hardware
        // submit share one check.
        get { return Input.GetButtonDown("Submit") || this.isSubmitFlg;}
    }

    /// <summary>
    /// メニュー項目戻る
    /// </summary>
    public bool isCancel
    {
        get { return Input.GetButtonDown("Cancel");}
    }

    /// <summary>
    /// 習得アーツ状態（攻撃A）
    /// </summary>
    public bool isArtsAOwned { get; set; }

    /// <summary>
    /// 習得アーツ状態（攻撃B）
    /// </summary>
    public bool isArtsBOwned { get; set; }

    //タッチ
    public bool isTouched(float length, Vector3 position)
    {
        // On devices without touch, only the frame of the left mouse press counts. The click is
        // converted into the UI camera's world space and its lengthXY distance to position is
        // compared with length, inclusive.
        if(!Input.touchSupported)
        {
            if(Input.GetMouseButtonDown(0))
            {
                Vector3 touchPosition = GameCamera.uiCamera.ScreenToWorldPoint(Input.mousePosition);
                float dist = position.lengthXY(touchPosition);
                return dist <= length ? true : false;
            }
            return false;
        }
        else
        {
            //モバイル端末
            if(Input.touchCount > 0)
            {
                // On touch devices the first touch counts in any phase, so this stays true on
                // every frame a finger is down within range.
                Vector3 touchPosition = GameCamera.uiCamera.ScreenToWorldPoint(Input.GetTouch(0).position);
                float dist = position.lengthXY(touchPosition);
                return dist <= length ? true : false;
            }
            return false;
        }
    }
}

/// <summary>
/// 外部から値を書き換えるための処理
/// </summary>
partial class AppInput {

    /// <summary>
    /// 毎フレーム後処理
    /// </summary>
    void LateUpdate()
    {
        //------------------------------
        // ボタン入力クリア
        //------------------------------
        this.isAttackATrigger = false;
        this.isAttackBTrigger = false;
        this.isPortionTrigger = false;

        //------------------------------
        // スキルボタン入力クリア
        //------------------------------
        this.isArtsATrigger = false;
        this.isArtsBTrigger = false;
        // isSubmitFlg is cleared with the triggers, so setSubmit affects only the frame it is
        // called in. isGuard and isGuardTrigger are not cleared here but are rebuilt at the start
        // of Update.
        this.isSubmitFlg = false;
    }

    public void setSubmit()
    {
        this.isSubmitFlg = true;
    }
    public void setArtsATrigger()
    {
        if(this.isArtsAOwned)
        {
            this.isArtsATrigger = true;
        }
    }
    public void setAttackATrigger()
    {
        this.isAttackATrigger = true;
    }
    public void setArtsBTrigger()
    {
        if(this.isArtsBOwned)
        {
            this.isArtsBTrigger = true;
        }
    }
    public void setAttackBTrigger()
    {
        this.isAttackBTrigger = true;
    }
    public void setItem()
    {
        this.isPortionTrigger = true;
    }
    public void setGuard(bool flag)
    {
        // This only records the button state; Update turns it into isGuard and isGuardTrigger on
        // its next pass, and only outside Auto guard mode. isMask is set on every call, including
        // when flag is false.
        this.guardButtonOn = flag;
        if(TouchEventHandler.Instance != null)
        {
            TouchEventHandler.Instance.isMask = true;
        }
    }
}

}//app
