/*
 * Priority-based behavior chooser for a character. Manager keeps per-group cooldown timers, use
 * counts and a once bit, plus a think timer, and holds the first State of a list linked through
 * next. execute starts from a pending sequence continuation if one is set, otherwise from top, and
 * runs the first State in the nextI chain whose check passes. That state sets the owner's state
 * id, records its timer, count and group in the Manager, and returns its sequence link as the next
 * starting point. Select and Random are composite states that pick one child, by first match or by
 * weighted chance.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace app.think
{
  public class Manager
  {
    /// <summary>
    /// 1回の戦闘で何グループ使うか.
    /// </summary>
    public const int MaxGroup = 8;

    /// <summary>
    /// 現在の制限時間.
    /// </summary>
    public float[] timers { get; set; } = new float[MaxGroup];
    /// <summary>
    /// Remaining executions that must pass before count-limited states of each group may run again.
    /// </summary>
    public int[] counts { get; set; } = new int[MaxGroup];

    public Manager(Character c)
    {
      owner = c;
    }

    public Character owner { get; private set; }
    /// <summary>
    /// Holds only the first State given to add; the rest are reached through each state's nextI
    /// link.
    /// </summary>
    private State top { get; set; }
    
    /// <summary>
    /// Holds the continuation returned by the last executed state; while set, execute searches from
    /// here instead of top.
    /// </summary>
    private State next { get; set; }

    /// <summary>
    /// 使っているグループ対応ビット管理.
    /// </summary>
    int groupBit { get; set; }

    //難易度レベル
    public int level { get; set; }

    //思考制限時間
    private float thinkTimer { get; set; }

    public float targetDistance { get; set; }
    public bool isThinkable
    {
      get
      {
        // Callers read this; thinkTimer is lowered by updateThinkTimer and set by states
        // configured with setThinkTimer.
        return thinkTimer <= 0f;
      }
    }

    public void updateThinkTimer(float deltaTime)
    {
      thinkTimer -= deltaTime;
    }
    public void setThinkTimer(float timer)
    {
      thinkTimer = timer;
    }

    public void setTimer(int group , float timer)
    {
      timers[group] = timer;
    }

    public void setCount(int group , int count)
    {
      // Stored one higher because execute calls updateCount right after the state runs; count 2
      // becomes 3 and then 2, so the group stays blocked for two later executions.
      counts[group] = count + 1;
    }

    public bool checkTimer(int group)
    {
      return timers[group] <= 0f;
    }

    public bool checkBit(int group)
    {
      // True when the group's bit is clear; setBit stores only the given group's bit and replaces
      // any earlier value.
      return  (groupBit & (1 << group)) == 0; 
    }

    public bool checkCount(int group)
    {
      return counts[group] <= 0;
    }

    /// <summary>
    /// 使用してるグループを通知.
    /// </summary>
    /// <param name="group">Group.</param>
    public void setBit(int group)
    {
      groupBit = (1 << group);
    }

    /// <summary>
    /// タイマーをリセット.
    /// </summary>
    public void reset()
    {
      // Only timers are cleared; counts, groupBit, next and thinkTimer keep their values.
      for(int i=0;i< timers.Length;++i)
      {
        timers[i] = 0f;
      }
    }

    public State add(State t)
    {
      // Returns t so callers can chain next() from it; later calls set no link.
      if(top == null)
      {
        top = t;
      }
      return t;
    }

    public void update(float deltaTime)
    {
      for(int i=0;i< timers.Length;++i)
      {
        // Only positive timers count down, so each one crosses to zero or slightly below once and
        // then stays there.
        if(timers[i] > 0f)
        {
          timers[i] -= deltaTime;
        }
      }
    }

    void updateCount()
    {
      for(int i = 0;i < counts.Length;++i)
      {
        if(counts[i] > 0)
        {
          --counts[i];
        }
      }
    }

    public bool isSequence
    {
      get
      {
        return next != null;
      }
    }

    /// <summary>
    /// 実行.
    /// </summary>
    public void execute()
    {
      State executeState = top;
      if(next != null)
      {
        executeState = next;
      }
      if(executeState != null)
      {
        for(State state = executeState ; state != null ; state = state.nextI)
        {
          if(state.check(this))
          {
            // The returned continuation becomes the new start point; null sends the next search
            // back to top.
            next = state.execute(this);
            updateCount();
            return;
          }
        }
      }
      // Reached when no state passes. An active continuation is dropped and the search is retried
      // once from top, while a failing top chain just logs and runs nothing.
      Debug.LogError("思考エラー.リセットして再試行します");
      if(next != null)
      {
        next = null;
        execute();
      }
    }
  }

  /// <summary>
  /// 状態.
  /// </summary>
  public class State
  {
    public State(int id = -1)
    {
      idI = id;
    }

    /// <summary>
	  /// 	動作ID.
    /// </summary>
    int idI { get; set; }

    /// <summary>
	  /// 	制限時間.
    /// </summary>
    float timerI { get; set; }

    /// <summary>
    /// グループID.
    /// </summary>
    int groupI { get; set; } = -1;

    /// <summary>
	  /// 	実行回数.
    /// </summary>
    int countI { get; set; }

    /// <summary>
	  /// 	レベル.
    /// </summary>
    int levelI { get; set; } = -1;

    /// <summary>
	  /// 	フラグ.
    /// </summary>
    Flag flag { get; set; }
    /// <summary>
    /// nextI is the alternative tried when this state's check fails; sequenceI is where the next
    /// execute begins after this state runs.
    /// </summary>
    public State nextI { get; private set; }
    public State sequenceI{ get; private set; }
    System.Action callback { get; set; }

    /// <summary>
    /// 移動距離.
    /// </summary>
    Func<float , bool> distanceI { get; set; }
    Func<bool> conditionalI { get; set; }
    
    /// <summary>
    /// -1 means running this state leaves the Manager's think timer unchanged.
    /// </summary>
    float thinkTimer { get; set; } = -1f;

    /// <summary>
    /// Every filter must pass; count, timer and once apply only when configured, and all use the
    /// single groupI.
    /// </summary>
    public bool check(Manager man)
    {
      if(!checkCount(man))
      {
        return false;
      }
      if(!checkTimer(man))
      {
        return false;
      }
      if(!checkBit(man))
      {
        return false;
      }
      if(!checkLevel(man))
      {
		      return false;
	    }
      if(distanceI != null)
      {
        if(!distanceI(man.targetDistance))
        {
          return false;
        }
      }
      if(conditionalI != null)
      {
        if(!conditionalI())
        {
          return false;
        }
      }

      return true;
    }

    public T distance<T>(Func<float , bool> d) where T: State
    {
      return (T)distance(d);
    }
    public State distance(Func<float , bool> d)
    {
      // Delegate.Combine allows repeated calls, but invoking a combined Func returns only the last
      // delegate's result.
      distanceI = (Func<float , bool>)System.Delegate.Combine(distanceI , d);
      return this;
    }
    public State conditional(Func<bool> c)
    {
      conditionalI = (Func<bool>)System.Delegate.Combine(conditionalI , c);
      return this;
    }

    public void addEvent(System.Action action)
    {      
      callback = (System.Action)System.Delegate.Combine(callback , action);
    }

    public bool checkCount(Manager man)
    {
      // A count of 0 or less means unlimited.
      if(countI <= 0)
      {
        return true;
      }
      return man.checkCount(groupI);
    }

    public bool checkTimer(Manager man)
    {
      if(timerI <= 0f)
      {
        return true;
      }
      return man.checkTimer(groupI);

    }

    public bool checkBit(Manager man)
    {
      if((flag & Flag.Once) == 0)
      {
        return true;
      }
      return man.checkBit(groupI);
    }

    public bool checkLevel(Manager man)
    {
      if(levelI < 0)
      {
	      return true;
      }
      // levelI is a maximum: level 2 passes at manager levels 0, 1 and 2 and fails at 3.
      return levelI >= man.level;
    }

    public State id(int i)
    {
      idI = i;
      return this;
    }

    public T level<T>(int i) where T :State
    {
      return (T)level(i);
    }

    public State level(int i)
    {
      levelI = i;
      return this;
    }

    /// <summary>重み付きの候補を足す（Random の表で、level や distance の後に続けるとき）</summary>
    public State add(State s, float weight) => ((Random)this).add(s, weight);

    public State group(int g)
    {
      groupI = g;
      return this;
    }

    public State once(int g = 0)
    {
      groupI = g;
      flag |= Flag.Once;
      return this;
    }

    /// <summary>
    /// count, timer and once all write groupI, so a state uses one group and the last call decides
    /// which.
    /// </summary>
    public State count( int g , int count)
    {
      countI = count;
      groupI = g;
      return this;
    }

    public State timer(int timerID , float time)
    {
      timerI = time;
      groupI = timerID;
      return this;
    }

    public State setThinkTimer(float t)
    {
      thinkTimer = t;
      return this;
    }

    public State execute(Manager man)
    {
      State listNext = executeInternal(man);
      // This bookkeeping runs after executeInternal, so a Select or Random records its own
      // settings after its chosen child has recorded the child's.
      if(timerI > 0f && groupI >= 0)
      {
        man.setTimer(groupI , timerI);
      }
      if(countI > 0 && groupI >= 0)
      {
        man.setCount(groupI , countI);
      }
      if(groupI >= 0)
      {
        man.setBit(groupI);
      }
      callback?.Invoke();
      if(thinkTimer >= 0f)
      {
        man.setThinkTimer(thinkTimer);
      }
      //次の状態を通知する
      return listNext;
    }

    /// <summary>
    /// Returns the argument rather than this, so a.next(b).next(c) links a, b and c in order.
    /// </summary>
    public State next(State s)
    {
      nextI = s;
      return s;
    }

    public State sequence(State s)
    {
      sequenceI = s;
      return s;
    }

    /// <summary>
    /// State execute internal.
    /// </summary>
    /// <returns>The execute internal.</returns>
	  protected virtual State executeInternal(Manager man)
    {
      // Switches the owner to idI, which is -1 unless set through the constructor or id(), and
      // returns the sequence continuation.
      man.owner.setState(idI , true);
      return sequenceI;
    }

    [Flags]
    public enum Flag
    {
      None = 0,
      Once = 1 << 0,
    }

  }

  /// <summary>
  /// どれかひとりしか行わない分岐.
  /// 条件にあったものを1つ選んで終了する
  /// </summary>
  public class Select : State
  {
    public Select() : base(-1)
    {
    }

    List<State> cod{ get; set; } = new List<State>();

    public Select add(State s)
    {
      cod.Add(s);
      return this;
    }

    /// <summary>
    /// The first passing child runs; if none passes, null is returned, and the Manager starts from
    /// top next time.
    /// </summary>
    protected override State executeInternal(Manager man)
    {
      for(int i=0;i< cod.Count;++i)
      {
        if(cod[i].check(man))
        {
          return cod[i].execute(man);
        }
      }
      //ここまで来ないはず
      return null;
    }
  }

  /// <summary>
  /// 操作者はランダムに条件のあったものを1つ選んで終了する。
  /// </summary>
  public class Random : State
  {
    public class Work
    {
      public float weight { get; set; }
      public State state { get; set; }
    }

    List<Work> cod { get; set; } = new List<Work>();

    public Random() : base(-1)
    {
    }

    /// <summary>
    /// Hides State.level so that chaining keeps the Random type and its add(State, float).
    /// </summary>
    public new Random level(int i) => level<Random>(i);

    public Random add(State s,float w)
    {
      cod.Add(new Work(){ state = s , weight = w});
      return this;
    }

    protected override State executeInternal(Manager man)
    {
      // Weights of passing children are summed and their positions marked; A 1 (passes), B 3
      // (fails) and C 2 (passes) total 3, and a roll of 2.5 skips A at 1, ignores B and picks C at
      // 3.
      float weight = 0f;
      ulong bit = 0ul;
      for(int i = 0;i < cod.Count;++i)
      {
        if(cod[i].state.check(man))
        {
          weight += cod[i].weight;
          bit |= (uint)(1 << i);
        }
      }
      if(weight == 0f)
      {
        // With no passing child, or only zero weights, the first child is executed regardless of
        // its check.
        return cod[0].state.execute(man);
      }
      float randNum = UnityEngine.Random.Range(0f, weight);
      float localWeight = 0f;
      for(int i = 0;i < cod.Count;++i)
      {
          if((bit & (uint)(1 << i)) != 0)
          {
              localWeight += cod[i].weight;
              if(randNum <= localWeight)
    		  {
                  return cod[i].state.execute(man);
              }
          }
      }

      return null;
    }
  }
}
