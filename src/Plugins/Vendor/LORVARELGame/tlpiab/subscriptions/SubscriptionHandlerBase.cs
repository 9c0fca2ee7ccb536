/*
 * Tracks what is known of a subscription as one of three states: no server answer yet, not
 * subscribed, or subscribed until a date. subscriptionActive is derived from that state, and
 * subclasses ask the server and report through updateState.
 */
using System;
using System.Collections.Generic;
using com.beltelor.LORVARELGame.Purchases;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELGame.tlpiab.subscriptions {
  public interface ISubscriptionHandler {
    /// The server's last answer; before any answer, a stored subscription that had not expired.
    IRxVal<bool> subscriptionActive { get; }
    IRxVal<bool> contactingServer { get; }
    /// None when the server could not be asked.
    Future<Option<bool>> checkIfSubscribed();
  }

  public abstract class SubscriptionHandlerBase : ISubscriptionHandler {
    public struct NoInfo { public override string ToString() => nameof(NoInfo); }
    public struct NotSubscribed { public override string ToString() => nameof(NotSubscribed); }
    public struct HasDate {
      public readonly DateTime date;
      public HasDate(DateTime date) { this.date = date; }
      /// <summary>
      /// Compared with the local clock each time it is read; subscriptionActive reads it only when
      /// state changes.
      /// </summary>
      public bool valid => date > DateTime.Now;
      public override string ToString() => $"{nameof(HasDate)}({date})";
    }

    public class State {
      public readonly OneOf<NoInfo, NotSubscribed, HasDate> s;
      State(OneOf<NoInfo, NotSubscribed, HasDate> s) { this.s = s; }

      public static readonly State noInfo = new State(new NoInfo());
      public static readonly State notSubscribed = new State(new NotSubscribed());
      public static State hasDate(DateTime until) => new State(new HasDate(until));

      /// <summary>
      /// False only for NoInfo, the first alternative.
      /// </summary>
      public bool contactedWithServer => !s.isA;
      public override string ToString() => $"{nameof(State)}({s})";
    }

    public readonly string uniqueId;
    readonly IRxRef<State> _state = RxRef.a(State.noInfo);
    public IRxVal<State> state => _state;
    public IRxVal<bool> subscriptionActive { get; }
    public abstract IRxVal<bool> contactingServer { get; }

    protected SubscriptionHandlerBase(
      IAPStateProvider iab, string uniqueId, ICollection<SubscriptionIAP> iaps, bool subscriptionActiveWhileOffline
    ) {
      this.uniqueId = uniqueId;
      // NoInfo gives subscriptionActiveWhileOffline, NotSubscribed false and HasDate whether its
      // date is still ahead; e.g. a date yesterday gives false.
      subscriptionActive = _state.map(st => st.s.fold(_ => subscriptionActiveWhileOffline, _ => false, d => d.valid));
    }

    /// <summary>
    /// State keeps reference equality, so setting the shared notSubscribed again notifies nobody,
    /// while each hasDate call builds a new object that notifies even with the same date.
    /// </summary>
    protected void updateState(State newState) => _state.value = newState;

    public abstract Future<Option<bool>> checkIfSubscribed();
  }
}
