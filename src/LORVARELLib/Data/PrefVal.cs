/*
 * Keeps values in Unity PlayerPrefs. An IPrefValueRW says how one value type is read from and
 * written to an entry by key. Booleans and ints map directly onto int entries, and any type with
 * an ISerializedRW is stored as a base64 string. PrefVal<A> reads its entry once when created,
 * holds the value in an RxRef that subscribers watch, and writes the entry whenever the value
 * changes. PrefValStorage pairs keys and defaults with the matching IPrefValueRW to build
 * PrefVals.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Data {
  /// How a value is kept in a PlayerPrefs entry.
  public interface IPrefValueRW<A> {
    A read(string key, A defaultValue);
    void write(string key, A value);
  }

  public static class PrefValRW {
    class Lambda<A> : IPrefValueRW<A> {
      readonly Fn<string, A, A> _read;
      readonly Act<string, A> _write;
      public Lambda(Fn<string, A, A> read, Act<string, A> write) { _read = read; _write = write; }
      public A read(string key, A defaultValue) => _read(key, defaultValue);
      public void write(string key, A value) => _write(key, value);
    }

    /// <summary>
    /// Stored as 1 or 0; any nonzero int reads back as true.
    /// </summary>
    public static readonly IPrefValueRW<bool> boolean = new Lambda<bool>(
      (key, d) => PlayerPrefs.GetInt(key, d ? 1 : 0) != 0, (key, v) => PlayerPrefs.SetInt(key, v ? 1 : 0)
    );
    public static readonly IPrefValueRW<int> integer = new Lambda<int>(PlayerPrefs.GetInt, PlayerPrefs.SetInt);

    /// Stored as base64 of the serialized bytes; an entry that can't be read gives the default or throws.
    public static IPrefValueRW<A> custom<A>(
      ISerializedRW<A> rw, PrefVal.OnDeserializeFailure onDeserializeFailure = PrefVal.OnDeserializeFailure.ReturnDefault,
      ILog log = null
    ) => new Lambda<A>(
      (key, d) => {
        // A null default tells an absent key apart from a stored string, so only an absent key
        // skips decoding.
        var stored = PlayerPrefs.GetString(key, null);
        if (stored == null) return d;
        try {
          // Returns the value when deserialization gives Some. A None, or bad base64 caught just
          // below, falls through to the failure handling.
          foreach (var info in rw.deserialize(Convert.FromBase64String(stored), 0)) return info.value;
        }
        catch (FormatException) {}
        // With ReturnDefault, the default is returned and a warning goes to the given log, or to
        // Log.d when none is given.
        if (onDeserializeFailure == PrefVal.OnDeserializeFailure.ThrowException)
          throw new SerializationException($"Can't deserialize {typeof(A)} from PlayerPrefs key '{key}': '{stored}'");
        (log ?? Log.d).warn($"Can't deserialize {typeof(A)} from PlayerPrefs key '{key}', using default {d}");
        return d;
      },
      (key, v) => PlayerPrefs.SetString(key, Convert.ToBase64String(rw.serialize(v).toArray()))
    );

    /// <summary>
    /// Takes custom's defaults, so an entry that can't be read gives the default and logs to Log.d.
    /// </summary>
    public static IPrefValueRW<Option<A>> opt<A>(ISerializedRW<A> rw) => custom(SerializedRW.opt(rw));
  }

  public class SerializationException : Exception {
    public SerializationException(string message) : base(message) {}
  }

  /// A value kept in PlayerPrefs under a key: read once (the default is stored when the key is absent), written on every change.
  public class PrefVal<A> : IRxRef<A> {
    readonly string key;
    readonly IPrefValueRW<A> rw;
    readonly RxRef<A> rx;

    public PrefVal(string key, A defaultValue, IPrefValueRW<A> rw) {
      this.key = key;
      this.rw = rw;
      // The entry is read only here. After this the value comes from the RxRef, so PlayerPrefs
      // changes made elsewhere are not picked up.
      rx = new RxRef<A>(rw.read(key, defaultValue));
      // A default read with no stored key is kept, so that the next launch reads the same.
      if (!PlayerPrefs.HasKey(key)) rw.write(key, rx.value);
    }

    public A value {
      get => rx.value;
      set {
        // Setting an equal value writes nothing and skips the RxRef update. Otherwise the entry is
        // written before the RxRef changes, so subscribers run with the entry already updated.
        if (EqualityComparer<A>.Default.Equals(rx.value, value)) return;
        rw.write(key, value);
        rx.value = value;
      }
    }

    public ISubscription subscribe(IDisposableTracker tracker, Act<A> onEvent) => rx.subscribe(tracker, onEvent);
    /// Writes the prefs to disk now (they are written on every change anyway).
    public void save() => PlayerPrefs.Save();
    public override string ToString() => $"{nameof(PrefVal<A>)}({key}: {value})";
  }

  public static class PrefVal {
    public enum OnDeserializeFailure : byte { ReturnDefault, ThrowException }

    public static readonly PrefValStorage player = new PrefValStorage();
  }

  public class PrefValStorage {
    public PrefVal<A> create<A>(string key, A defaultValue, IPrefValueRW<A> rw) => new PrefVal<A>(key, defaultValue, rw);

    public PrefVal<bool> boolean(string key, bool defaultValue) => create(key, defaultValue, PrefValRW.boolean);
    public PrefVal<int> integer(string key, int defaultValue) => create(key, defaultValue, PrefValRW.integer);

    public PrefVal<A> custom<A>(
      string key, A defaultValue, ISerializedRW<A> rw,
      PrefVal.OnDeserializeFailure onDeserializeFailure = PrefVal.OnDeserializeFailure.ReturnDefault, ILog log = null
    ) => create(key, defaultValue, PrefValRW.custom(rw, onDeserializeFailure, log));

    public PrefVal<Option<A>> opt<A>(
      string key, Option<A> defaultValue, ISerializedRW<A> rw,
      PrefVal.OnDeserializeFailure onDeserializeFailure = PrefVal.OnDeserializeFailure.ReturnDefault, ILog log = null
    ) => custom(key, defaultValue, SerializedRW.opt(rw), onDeserializeFailure, log);

    /// <summary>
    /// Stored as an array and read back into a set, so element order is not kept and repeated
    /// elements collapse into one. A null default becomes the empty set.
    /// </summary>
    public PrefVal<ImmutableHashSet<A>> hashSet<A>(
      string key, ISerializedRW<A> rw, ImmutableHashSet<A> defaultValue = null,
      PrefVal.OnDeserializeFailure onDeserializeFailure = PrefVal.OnDeserializeFailure.ReturnDefault, ILog log = null
    ) => custom(
      key, defaultValue ?? ImmutableHashSet<A>.Empty,
      SerializedRW.immutableArray(rw).map(arr => arr.ToImmutableHashSet().some(), set => set.ToImmutableArray()),
      onDeserializeFailure, log
    );
  }
}
