/*
 * Holds the game's settings (volumes, a bit set of options, guard area, notice level, language and
 * seven on-screen buttons) and saves or loads them as one binary record. Most options live in the
 * single flag field, which isFlag, addFlag and subFlag work on, while autoAim and guardType give
 * numeric views over its bits. read must take fields in exactly the order writer emits them.
 */
using System.IO;

namespace app {
  public class Configuration {
    /// <summary>
    /// ゲーム設定を表すフラグ列挙体
    /// </summary>
    [System.Flags]
    public enum Flag {
      //デフォルト
      Default = 1 << 0,
      /// <summary>
      /// Shares bit 0 with Default, so resetting flag to Default also turns this bit on.
      /// </summary>
      FPS60 = 1 << 0,
      //マニアック
      Maniac = 1 << 1,
      //パッドを隠す
      HidePad = 1 << 2,
      //高画質テクスチャ
      HiRes = 1 << 3,
      //オートエイムタップ操作（半自動）
      AutoAimSemi = 1 << 4,
      //オートエイム払いのような操作（全自動）
      AutoAim = 1 << 5,
      //ガードボタン操作
      ButtonGuard = 1 << 6,
      //簡易モード
      LiteMode = 1 << 7,
      //カメラの動きを抑えるモード
      DisableCameraShake = 1 << 8,
      //カスタムパッド
      CustomPad = 1 << 9,
      //カスタムガードエリア
      CustomGuard = 1 << 10,
      //ガードの向きを反転（パッドから見たガードの操作と逆にする）
      ReverseGuard = 1 << 11,
      //オートアタック
      AutoAttack = 1 << 12
    }

    /// <summary>ボタン配置の並び（buttonPositions の添字）</summary>
    public enum ButtonLayout { Assult, Guard }
    /// <summary>guardType の値（0: パッドを払ってガード、1: ボタンでガード）</summary>
    public static class GuardType { public const int Auto = 0; }

    const int NoticeID = 11;
    const int ButtonCount = 7;
    const int version = 0;

    public int autoAim {
      // AutoAim is tested first, so if both bits are set the result is 2.
      get { return isFlag( Flag.AutoAim ) ? 2 : ( isFlag( Flag.AutoAimSemi ) ? 1 : 0 ); }
      set {
        // Any value other than 1 or 2 (for example 3) clears both bits and reads back as 0.
        if ( value == 2 ) {
          addFlag( Flag.AutoAim );
          subFlag( Flag.AutoAimSemi );
        } else if ( value == 1 ) {
          subFlag( Flag.AutoAim );
          addFlag( Flag.AutoAimSemi );
        } else {
          subFlag( Flag.AutoAim );
          subFlag( Flag.AutoAimSemi );
        }
      }
    }
    
    public bool isFlag( Flag f ) {
      // True when any bit of f is set, not only when all of them are.
      return ( f & flag ) != 0;
    }

    public void addFlag( Flag f ) {
      flag |= f;
    }

    public void subFlag( Flag f ) {
      flag &= ~f;
    }

    //音関連
    public float bgmVolume { get; set; }

    public float seVolume { get; set; }

    //お知らせ
    short notice { get; set; }
    public bool checkNotice() {
      // Stored notice values below 11 mean there is a notice the player has not seen; updateNotice
      // marks it seen.
      return notice < NoticeID;
    }
    public void updateNotice() {
      notice = NoticeID;
    }

    //ガードタイプ
    public int guardType {
      get { return isFlag( Flag.ButtonGuard ) ? 1 : 0; }
      set {
        if ( value == 1 )
          addFlag( Flag.ButtonGuard );
        else
          subFlag( Flag.ButtonGuard );
      }
    }
    //ガードの範囲
    short guradAreaRaw { get; set; }

    //言語設定
    public byte language { get; set; }

    public float guradArea {
      get {
        // The raw value is in steps of 1/256, so a raw 128 gives 0.5.
        return ( guradAreaRaw / 256f ).clamp( -1f, 1f );
      }
      set {
        // For example, 1.5 becomes 384 and is limited to 256, which reads back as 1.0.
        var val = (short)( value * 256f );
        if ( val > 256 ) val = 256;
        else if ( val < -256 ) val = -256;
        guradAreaRaw = val;
      }
    }

    public UnityEngine.Vector2[] buttonPositions { get; set; } = new UnityEngine.Vector2[ 7 ];

    public float[] buttonSize { get; set; } = new float[ 7 ];

    Flag flag = Flag.Default;

    /// <summary>
    /// Keeps the guard type and auto-aim mode across the reset; the buttons, language and notice
    /// are left as they are.
    /// </summary>
    public void setDefault() {
      int gType = guardType;
      int aType = autoAim;
      bgmVolume = seVolume = 0.0f;
      flag = Flag.Default;
      guradAreaRaw = 0;

      guardType = gType;
      autoAim = aType;
    }

    public void read( BinaryReader reader ) {
      // Skips the version number that writer stores first.
      reader.ReadInt32();
      bgmVolume = reader.ReadSingle();
      seVolume = reader.ReadSingle();
      flag = (Configuration.Flag)reader.ReadInt32();
      guradAreaRaw = reader.ReadInt16();
      notice = reader.ReadInt16();

      // Reads ButtonCount entries, so both arrays must hold at least that many.
      for ( var i = 0; i < ButtonCount; i++ ) {
        buttonPositions[ i ] = new UnityEngine.Vector2( reader.ReadSingle(), reader.ReadSingle() );
        buttonSize[ i ] = reader.ReadSingle();
      }
      language = reader.ReadByte();
    }
    public void writer( BinaryWriter writer ) {
      writer.Write( version );
      writer.Write( bgmVolume );
      writer.Write( seVolume );
      writer.Write( (int)flag );
      writer.Write( guradAreaRaw );
      writer.Write( notice );
      //ボタンポジションをのセーブ
      for ( var i = 0; i < ButtonCount; i++ ) {
        writer.Write( buttonPositions[ i ].x );
        writer.Write( buttonPositions[ i ].y );
        writer.Write( buttonSize[ i ] );
      }

      writer.Write( language );
    }
  }
}
