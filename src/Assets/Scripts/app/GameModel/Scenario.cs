/*
 * Holds one save's story state: a 64-bit mask of started scenarios, one progress byte per scenario
 * flag, per-character dialogue progress bytes, per-stage clear counts and accumulated play time.
 * Most setters only move values forward, and check and the isX queries read them to gate content.
 * read and write move the same fields in the same fixed order, so a change to one needs the same
 * change to the other.
 */
using System;
using System.IO;
using UnityEngine;

namespace app {
  public class Scenario {
    /// <summary>
    /// Values are bit positions in senarioBit and indices into senarioProgress. The gaps are set
    /// explicitly: Quest00 is 16, and Tutorial through ManiacOpened run 32 to 36 after Arena at 31;
    /// End = 64 sizes the progress array.
    /// </summary>
    public enum ScenarioFlag
    {
      None,
      NONE = None,
      MainScenario00_Cave,
      MainScenario01_Forest,
      MainScenario02_Swamp,
      MainScenario03_Ruin,
      MainScenario04_Sea,
      MainScenario05_Volcano,
      MainScenario06_Castle,
      MainScenario07_IceCave,
      MainScenario08_Sanctuary,
      MainSenarioEnd = 15,
      Quest00,

      Arena = 31,
      Tutorial,
      Review,
      Purchased,
      AutoAim,
      ManiacOpened,
      End = 64,
    }

    /// <summary>
    /// Values index characterProgress; Undef = -1 means "no character" and is skipped by check and
    /// the add/force updaters.
    /// </summary>
    public enum Characters
    {
      Undef = -1,
      Guide,
      MysteriousMan,
      Rival,
      Girl,
      LadyKnight,
      OldWoman,
      Mentor,
      DungeonKeeper,
      Miner,
      Farmer,
      Max = 32
    }

    public enum Condition {
      EQ, GEQ,
    }

    /// <summary>
    /// Starts as 2, which sets bit 1, MainScenario00_Cave (None is 0), so a new game has the cave
    /// scenario already started.
    /// </summary>
    public ulong senarioBit { get; private set; } = 2;
    /// <summary>
    /// One byte per flag (64), matching the 64 bytes read back in read.
    /// </summary>
    public byte[] senarioProgress { get; private set; } = new byte[(int)ScenarioFlag.End];
    /// <summary>
    /// Max * 64 = 2048 bytes, matching read; the shown methods index it only by a Characters value.
    /// </summary>
    public byte[] characterProgress { get; private set; } = new byte[(int)app.Scenario.Characters.Max * 64];
    /// <summary>
    /// One clear count per stage type, 20 entries, matching read.
    /// </summary>
    public byte[] stageProgress { get; private set; } = new byte[20];


    /// <summary>
    /// Clears the listed scenario bits and their progress, five characters' dialogue progress and
    /// every stage count; flags such as Tutorial, Purchased or Quest00, other characters and play
    /// time are kept.
    /// </summary>
    public void reset()
    {
      resetScenario(ScenarioFlag.MainScenario00_Cave);
      resetScenario(ScenarioFlag.MainScenario01_Forest);
      resetScenario(ScenarioFlag.MainScenario02_Swamp);
      resetScenario(ScenarioFlag.MainScenario03_Ruin);
      resetScenario(ScenarioFlag.MainScenario04_Sea);
      resetScenario(ScenarioFlag.MainScenario05_Volcano);
      resetScenario(ScenarioFlag.MainScenario06_Castle);
      resetScenario(ScenarioFlag.MainScenario07_IceCave);
      resetScenario(ScenarioFlag.MainScenario08_Sanctuary);
      resetScenario(ScenarioFlag.Arena);
      resetScenario(ScenarioFlag.MainSenarioEnd);
      characterProgress[(int)app.Scenario.Characters.MysteriousMan] = 0;
      characterProgress[(int)app.Scenario.Characters.Rival] = 0;
      characterProgress[(int)app.Scenario.Characters.LadyKnight] = 0;
      characterProgress[(int)app.Scenario.Characters.DungeonKeeper] = 0;
      characterProgress[(int)app.Scenario.Characters.Girl] = 0;
      resetStageProgress();
    }

    public void resetStageProgress()
    {
      for (int i = 0; i < stageProgress.Length; ++i)
      {
        stageProgress[i] = 0;
      }
    }

    void resetScenario(ScenarioFlag flag)
    {
      // ~(1ul << flag) has every bit set except the flag's, so the AND clears only that scenario.
      senarioBit &= ~(1ul << (int)flag);
      senarioProgress[(int)flag] = 0;
    }

    public bool isScenario(ScenarioFlag flag)
    {
      return (senarioBit & (1ul << (int)flag)) != 0;
    }

    public void addSenario(ScenarioFlag flag)
    {
      senarioBit |= (1ul << (int)flag);
    }

    /// <summary>
    /// Ignores flags not yet started, logging an error, and never lowers progress: with 4 stored,
    /// prog 3 leaves 4 and prog 6 stores 6.
    /// </summary>
    public void setProgress(ScenarioFlag flag, byte prog)
    {
      if(!isScenario(flag))
      {
        Debug.LogError("まだシナリオが開始されていません/" + flag + "/" + prog);
        return;
      }
      if(senarioProgress[(int)flag] < prog)
      {
        senarioProgress[(int)flag] = prog;
      }
    }

    /// <summary>
    /// Unlike resetScenario this keeps senarioProgress, so re-adding the flag restores the earlier
    /// progress.
    /// </summary>
    public void removeSenario(ScenarioFlag flag)
    {
      senarioBit &= ~(1ul << (int)flag);
    }
    /// <summary>
    /// プレイタイム
    /// </summary>
    public double playTime { get; private set; }
    /// <summary>
    /// Meant to be called once per frame; adds that frame's Time.deltaTime in seconds.
    /// </summary>
    public void addPlaytime()
    {
      playTime += Time.deltaTime;
    }
    public TimeSpan timeSpan { get { return TimeSpan.FromSeconds(playTime); } }


    /// <summary>
    /// Needs progress of at least 6 in the first five main scenarios and 9 in Volcano; isProgress
    /// also requires each flag to be started.
    /// </summary>
    public bool isLastDungeonAppeared()
    {
      return isProgress(ScenarioFlag.MainScenario00_Cave, 6)
        && isProgress(ScenarioFlag.MainScenario01_Forest, 6)
        && isProgress(ScenarioFlag.MainScenario02_Swamp, 6)
        && isProgress(ScenarioFlag.MainScenario03_Ruin, 6)
        && isProgress(ScenarioFlag.MainScenario04_Sea, 6)
        && isProgress(ScenarioFlag.MainScenario05_Volcano, 9)
        ;
    }

    public bool isProgress(ScenarioFlag flag, int p)
    {
      if(!isScenario(flag))
      {
        return false;
      }
      return senarioProgress[(int)flag] >= p;
    }

    /// <summary>
    /// Stores the number of cleared indices as highest index + 1 and never lowers it: with 1
    /// stored, clearing index 2 stores 3; clearing index 0 afterwards leaves 3.
    /// </summary>
    public void addStageProgress(GameDef.StageType stage, int index)
    {
      if(stageProgress[(int)stage] <= index)
      {
        stageProgress[(int)stage] = (byte)(index + 1);
      }
    }

    /// <summary>
    /// True when the stored count is above index, so with 3 stored indices 0 to 2 count as cleared.
    /// </summary>
    public bool isStageProgress(GameDef.StageType stage, int index)
    {
      return stageProgress[(int)stage] > index ? true : false;
    }

    /// <summary>
    /// Must mirror write: an 8-byte mask, then 64, 2048 and 20 bytes, then an 8-byte double; the
    /// arrays are replaced, not filled in place.
    /// </summary>
    public void read(BinaryReader reader)
    {
      // OR with 2 sets the cave scenario bit again on every load.
      senarioBit = reader.ReadUInt64() | 2;
      senarioProgress = reader.ReadBytes(64);
      characterProgress = reader.ReadBytes(2048);
      stageProgress = reader.ReadBytes(20);
      playTime = reader.ReadDouble();
    }

    public void write(BinaryWriter writer)
    {
      writer.Write(senarioBit);
      writer.Write(senarioProgress);
      writer.Write(characterProgress);
      writer.Write(stageProgress);
      writer.Write(playTime);
    }

    public bool isCharacterProgress(Characters chara, byte cProgress)
    {
      return characterProgress[(int)chara] >= cProgress;
    }


    /// <summary>
    /// None skips the scenario test, a scenarioProgress of 255 skips the progress test and Undef
    /// skips the character test. For example, check(Forest, 3, Girl, 2) is true only when Forest is
    /// started, its progress is at least 3 and Girl's is at least 2.
    /// </summary>
    public bool check(ScenarioFlag scenario, byte scenarioProgress, Characters chara, byte cProgress)
    {
      if(scenario != ScenarioFlag.None)
      {
        if((senarioBit & (1ul << (int)scenario)) == 0)
        {
          return false;
        }
        if(scenarioProgress < 255)
        {
          if(this.senarioProgress[(int)scenario] < scenarioProgress)
          {
            return false;
          }
        }
        if(chara != Characters.Undef)
        {
          if(cProgress > characterProgress[(int)chara])
          {
            return false;
          }
        }
      }
      else if(chara != Characters.Undef)
      {
        if(cProgress > characterProgress[(int)chara])
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// NPCのセリフを進めます
    /// </summary>
    /// <param name="chara">キャラ</param>
    /// <param name="messageID">進めるメッセージのID</param>
    public void addCharacterProgress(Characters chara, int messageID)
    {
      if(chara == Characters.Undef)
      {
        return;
      }
      if(characterProgress[(int)chara] == messageID)
      {
        characterProgress[(int)chara]++;
      }
    }

    /// <summary>
    /// Jumps past messageID regardless of order but never lowers: with 1 stored, messageID 4 stores
    /// 5; with 6 stored, it stays 6.
    /// </summary>
    public void forceUpdateCharacterProgress(Characters chara, int messageID)
    {
      if(chara == Characters.Undef)
      {
        return;
      }
      if(characterProgress[(int)chara] <= messageID)
      {
        characterProgress[(int)chara] = (byte)(messageID + 1);
      }
    }

    /// <summary>
    /// Sets the value back to 0 so this character's dialogue starts again from the first message.
    /// </summary>
    public void clearCharacterProgress(Characters chara)
    {
      characterProgress[(int)chara] = 0;
    }
  }
}
