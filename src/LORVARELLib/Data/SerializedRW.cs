/*
 * Builds binary serializers out of small parts. Each ISerializedRW writes a value into a Rope of
 * byte arrays, and reads one from a byte array at a start index, returning the value together with
 * the number of bytes it used. Composed readers such as and, opt and immutableArray therefore
 * start each part where the previous one ended. Lambda is the one implementation behind all of
 * them, and it turns an ArgumentException or IndexOutOfRangeException from a reader into None.
 * Numbers go through BitConverter.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Data {
  /// Bytes built up from parts without copying them on every join.
  public class Rope<A> {
    readonly ImmutableList<A[]> parts;

    Rope(ImmutableList<A[]> parts) { this.parts = parts; }
    public static Rope<A> a(A[] arr) => new Rope<A>(ImmutableList.Create<A[]>(arr));

    /// <summary>
    /// Joins only the lists of parts; the byte arrays are concatenated once, in toArray.
    /// </summary>
    public static Rope<A> operator +(Rope<A> r1, Rope<A> r2) => new Rope<A>(r1.parts.AddRange(r2.parts));
    public A[] toArray() => parts.SelectMany(_ => _).ToArray();
  }

  public struct DeserializeInfo<A> {
    public readonly A value;
    public readonly int bytesRead;
    public DeserializeInfo(A value, int bytesRead) { this.value = value; this.bytesRead = bytesRead; }
  }

  public interface ISerializer<in A> {
    Rope<byte> serialize(A a);
  }

  public interface IDeserializer<A> {
    /// None when the bytes from `startIndex` on do not hold an A.
    Option<DeserializeInfo<A>> deserialize(byte[] serialized, int startIndex);
  }

  public interface ISerializedRW<A> : ISerializer<A>, IDeserializer<A> {}

  /// Binary serializers: fixed-size little-endian numbers, length-prefixed strings and collections.
  public static class SerializedRW {
    class Lambda<A> : ISerializedRW<A> {
      readonly Fn<A, Rope<byte>> ser;
      readonly Fn<byte[], int, Option<DeserializeInfo<A>>> deser;

      public Lambda(Fn<A, Rope<byte>> ser, Fn<byte[], int, Option<DeserializeInfo<A>>> deser) {
        this.ser = ser;
        this.deser = deser;
      }

      public Rope<byte> serialize(A a) => ser(a);

      public Option<DeserializeInfo<A>> deserialize(byte[] serialized, int startIndex) {
        try { return deser(serialized, startIndex); }
        catch (ArgumentException) { return Option<DeserializeInfo<A>>.None; }
        catch (IndexOutOfRangeException) { return Option<DeserializeInfo<A>>.None; }
      }
    }

    /// <summary>
    /// Rejects input that is too short before reading it: 5 bytes read from index 2 leave 3, fewer
    /// than the 4 an int needs, so the result is None.
    /// </summary>
    static ISerializedRW<A> fixedSize<A>(int size, Fn<A, byte[]> toBytes, Fn<byte[], int, A> fromBytes) =>
      new Lambda<A>(
        a => Rope<byte>.a(toBytes(a)),
        (bytes, idx) => bytes.Length - idx < size
          ? Option<DeserializeInfo<A>>.None
          : new DeserializeInfo<A>(fromBytes(bytes, idx), size).some()
      );

    public static readonly ISerializedRW<byte> byte_ = fixedSize(1, b => new[] { b }, (bytes, i) => bytes[i]);
    public static readonly ISerializedRW<bool> boolean = fixedSize(1, b => new[] { (byte) (b ? 1 : 0) }, (bytes, i) => bytes[i] != 0);
    public static readonly ISerializedRW<ushort> uShort = fixedSize(2, BitConverter.GetBytes, BitConverter.ToUInt16);
    public static readonly ISerializedRW<int> integer = fixedSize(4, BitConverter.GetBytes, BitConverter.ToInt32);
    public static readonly ISerializedRW<long> lng = fixedSize(8, BitConverter.GetBytes, BitConverter.ToInt64);
    /// <summary>
    /// Stored as the long from ToBinary; a long that FromBinary rejects fails the read through
    /// mapTry.
    /// </summary>
    public static readonly ISerializedRW<DateTime> dateTime = lng.mapTry(DateTime.FromBinary, d => d.ToBinary());

    /// A null string is written as the empty one.
    public static readonly ISerializedRW<string> str = new Lambda<string>(
      s => {
        // Written as a 4-byte byte-count prefix followed by the UTF-8 bytes, so "hé" takes 4 + 3 =
        // 7 bytes. A negative count, or too few remaining bytes, gives None.
        var bytes = Encoding.UTF8.GetBytes(s ?? "");
        return integer.serialize(bytes.Length) + Rope<byte>.a(bytes);
      },
      (bytes, idx) => integer.deserialize(bytes, idx).flatMap(len =>
        len.value < 0 || bytes.Length - idx - len.bytesRead < len.value
          ? Option<DeserializeInfo<string>>.None
          : new DeserializeInfo<string>(
              Encoding.UTF8.GetString(bytes, idx + len.bytesRead, len.value), len.bytesRead + len.value
            ).some()
      )
    );

    /// <summary>
    /// The converted value keeps the inner byte count; a conversion that returns None rejects the
    /// bytes.
    /// </summary>
    public static ISerializedRW<B> map<A, B>(this ISerializedRW<A> rw, Fn<A, Option<B>> deserializeConversion, Fn<B, A> serializeConversion) =>
      new Lambda<B>(
        b => rw.serialize(serializeConversion(b)),
        (bytes, idx) => rw.deserialize(bytes, idx).flatMap(info =>
          deserializeConversion(info.value).map(b => new DeserializeInfo<B>(b, info.bytesRead))
        )
      );

    /// A conversion that may throw: a throwing one fails the deserialization.
    public static ISerializedRW<B> mapTry<A, B>(this ISerializedRW<A> rw, Fn<A, B> deserializeConversion, Fn<B, A> serializeConversion) =>
      map(rw, a => {
        try { return deserializeConversion(a).some(); }
        catch (Exception) { return Option<B>.None; }
      }, serializeConversion);

    /// <summary>
    /// A flag byte comes first, then the value only for Some: None takes 1 byte, and Some of an int
    /// takes 5.
    /// </summary>
    public static ISerializedRW<Option<A>> opt<A>(ISerializedRW<A> rw) => new Lambda<Option<A>>(
      o => o.fold(() => boolean.serialize(false), a => boolean.serialize(true) + rw.serialize(a)),
      (bytes, idx) => boolean.deserialize(bytes, idx).flatMap(isSome =>
        isSome.value
          ? rw.deserialize(bytes, idx + isSome.bytesRead)
              .map(a => new DeserializeInfo<Option<A>>(a.value.some(), isSome.bytesRead + a.bytesRead))
          : new DeserializeInfo<Option<A>>(Option<A>.None, isSome.bytesRead).some()
      )
    );

    /// <summary>
    /// A 4-byte count comes first, then the elements back to back, so two ints take 12 bytes. One
    /// element that fails to read fails the whole array.
    /// </summary>
    public static ISerializedRW<ImmutableArray<A>> immutableArray<A>(ISerializedRW<A> rw) => new Lambda<ImmutableArray<A>>(
      arr => arr.Aggregate(integer.serialize(arr.Length), (rope, a) => rope + rw.serialize(a)),
      (bytes, idx) => integer.deserialize(bytes, idx).flatMap(count => {
        var read = count.bytesRead;
        var builder = ImmutableArray.CreateBuilder<A>();
        for (var i = 0; i < count.value; i++) {
          var aOpt = rw.deserialize(bytes, idx + read);
          if (aOpt.isNone) return Option<DeserializeInfo<ImmutableArray<A>>>.None;
          builder.Add(aOpt.get.value);
          read += aOpt.get.bytesRead;
        }
        return new DeserializeInfo<ImmutableArray<A>>(builder.ToImmutable(), read).some();
      })
    );

    public static ISerializedRW<Tpl<A1, A2>> tpl<A1, A2>(ISerializedRW<A1> rw1, ISerializedRW<A2> rw2) =>
      and(rw1, rw2, F.t, t => t._1, t => t._2);

    /// <summary>
    /// The second part is read from where the first one ended, and the two byte counts add up.
    /// </summary>
    public static ISerializedRW<B> and<A1, A2, B>(
      ISerializedRW<A1> rw1, ISerializedRW<A2> rw2, Fn<A1, A2, B> mapper, Fn<B, A1> get1, Fn<B, A2> get2
    ) => new Lambda<B>(
      b => rw1.serialize(get1(b)) + rw2.serialize(get2(b)),
      (bytes, idx) => rw1.deserialize(bytes, idx).flatMap(a1 =>
        rw2.deserialize(bytes, idx + a1.bytesRead).map(a2 =>
          new DeserializeInfo<B>(mapper(a1.value, a2.value), a1.bytesRead + a2.bytesRead)
        )
      )
    );

    /// <summary>
    /// Nests the first two parts into a pair, which writes the same bytes as the three parts in
    /// order.
    /// </summary>
    public static ISerializedRW<B> and<A1, A2, A3, B>(
      ISerializedRW<A1> rw1, ISerializedRW<A2> rw2, ISerializedRW<A3> rw3,
      Fn<A1, A2, A3, B> mapper, Fn<B, A1> get1, Fn<B, A2> get2, Fn<B, A3> get3
    ) => and(
      tpl(rw1, rw2), rw3, (t, a3) => mapper(t._1, t._2, a3), b => F.t(get1(b), get2(b)), get3
    );
  }
}
