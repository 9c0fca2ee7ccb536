/*
 * Holds an integer in a reactive reference and, whenever the subscription reports a value, runs
 * the code events of every configured entry whose comparison against that value holds. Awake must
 * run before changeNumber or addNumber, because both write through the reference Awake creates.
 */
using System;
using AdvancedInspector;
using Assets.modules.code_events.Events;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.modules.code_events.Triggers {
  public class NumericEvent : MonoBehaviour, IMB_Awake {
    [SerializeField] int startingNumber;

    IRxRef<int> _number;
    [Inspect, ReadOnly, Expandable(false)]
    public IRxVal<int> number => _number;

    public void Awake() {
      _number = RxRef.a(startingNumber);
      // Entries are checked in array order and each matching entry fires on its own, so one value
      // can trigger several entries.
      _number.subscribe(gameObject, value => {
        foreach (var onNumberEvent in onNumberEvents) {
          if (onNumberEvent.isvalidFor(value))
            onNumberEvent.codeEvents.invoke();
        }
      });
    }

    [UsedImplicitly]
    public void changeNumber(int value) => _number.value = value;
    [UsedImplicitly]
    public void addNumber(int value) => _number.value = _number.value + value;

    enum Comparers {
      Equal, GreaterThan, LessThan
    }

    [SerializeField] OnNumber[] onNumberEvents = F.emptyArray<OnNumber>();

    [Serializable]
    class OnNumber {
      [SerializeField] int number;
      [SerializeField] Comparers comparer = Comparers.Equal;
      [SerializeField, NotNull, CreateDerived] public CodeEvent[] codeEvents = CodeEvent.empty;

      /// <summary>
      /// The incoming value is on the left: with number 5 and GreaterThan, a value of 7 matches and
      /// 5 does not.
      /// </summary>
      public bool isvalidFor(int value) {
        switch (comparer) {
          case Comparers.Equal: return value == number;
          case Comparers.GreaterThan: return value > number;
          case Comparers.LessThan: return value < number;
          default:
            throw new Exception();
        }
      }
    }
  }
}
