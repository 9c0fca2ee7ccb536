/*
 * Represents an optional value as a struct with a flag and a value, where the static None and
 * default(Option<A>) are the empty case. The constructor wraps any value, so Some may hold null;
 * F.opt and OptionExts.opt instead map null to None. Operations return new Options rather than
 * changing one, and an Option enumerates as zero or one item, so it works with foreach and LINQ.
 * The true, false and | operators let o1 || o2 pick the first Some.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace com.beltelor.LORVARELLib.Functional {
  public static class Option {
    public static Option<A> a<A>(A value) => new Option<A>(value);
    public static A getOrElse<A>(Option<A> opt, A orElse) => opt.getOrElse(orElse);
  }

  public struct Option<A> : IEquatable<Option<A>>, IEnumerable<A> {
    /// <summary>
    /// Never assigned, so it is the all-default value with isSome false.
    /// </summary>
    public static readonly Option<A> None;

    readonly A value;
    public readonly bool isSome;

    public Option(A value) {
      this.value = value;
      isSome = true;
    }

    public bool isNone => !isSome;
    public Option<A> none => None;

    public A get { get {
      if (isSome) return value;
      throw new InvalidOperationException($"#get on None: Option<{typeof(A)}>");
    } }

    /// <summary>
    /// No check: on None this is default(A).
    /// </summary>
    public A __unsafeGetValue => value;

    /// <summary>
    /// Always writes a, default(A) on None; the bool says whether it is a real value.
    /// </summary>
    public bool valueOut(out A a) {
      a = value;
      return isSome;
    }

    public A getOrElse(A orElse) => isSome ? value : orElse;
    /// <summary>
    /// orElse is called only on None, so a costly fallback is not built when a value exists.
    /// </summary>
    public A getOrElse(Fn<A> orElse) => isSome ? value : orElse();
    public Option<A> orElse(Fn<Option<A>> other) => isSome ? this : other();
    public Option<B> map<B>(Fn<A, B> f) => isSome ? new Option<B>(f(value)) : Option<B>.None;
    public Option<B> flatMap<B>(Fn<A, Option<B>> f) => isSome ? f(value) : Option<B>.None;
    public Option<A> filter(Fn<A, bool> predicate) => isSome && predicate(value) ? this : None;
    public bool exists(Fn<A, bool> predicate) => isSome && predicate(value);
    /// <summary>
    /// Compares with EqualityComparer&lt;A&gt;.Default, so None never matches, even for a
    /// default(A).
    /// </summary>
    public bool exists(A a) => isSome && EqualityComparer<A>.Default.Equals(value, a);
    public B fold<B>(B ifEmpty, Fn<A, B> ifNonEmpty) => isSome ? ifNonEmpty(value) : ifEmpty;
    public B fold<B>(Fn<B> ifEmpty, Fn<A, B> ifNonEmpty) => isSome ? ifNonEmpty(value) : ifEmpty();

    public void voidFold(Action ifEmpty, Act<A> ifNonEmpty) {
      if (isSome) ifNonEmpty(value); else ifEmpty();
    }

    /// <summary>
    /// A Some becomes Left here, the reverse of toRight below, where a Some becomes Right.
    /// </summary>
    public Either<A, B> toLeft<B>(B right) => isSome ? Either<A, B>.Left(value) : Either<A, B>.Right(right);
    public Either<B, A> toRight<B>(B left) => isSome ? Either<B, A>.Right(value) : Either<B, A>.Left(left);

    public static implicit operator Option<A>(OptionNone _) => None;
    public static bool operator true(Option<A> opt) => opt.isSome;
    public static bool operator false(Option<A> opt) => opt.isNone;
    /// <summary>
    /// Both operands are evaluated here; with || the right operand is skipped when o1 is Some,
    /// through operator true.
    /// </summary>
    public static Option<A> operator |(Option<A> o1, Option<A> o2) => o1.isSome ? o1 : o2;
    public static bool operator ==(Option<A> a, Option<A> b) => a.Equals(b);
    public static bool operator !=(Option<A> a, Option<A> b) => !a.Equals(b);

    /// <summary>
    /// Two Nones are equal whatever their stored value; Some values compare with
    /// EqualityComparer&lt;A&gt;.Default.
    /// </summary>
    public bool Equals(Option<A> other) =>
      isSome == other.isSome && (isNone || EqualityComparer<A>.Default.Equals(value, other.value));
    public override bool Equals(object obj) => obj is Option<A> && Equals((Option<A>) obj);
    /// <summary>
    /// None hashes to 0, as does a Some whose value hashes to 0, such as Some(0) for int.
    /// </summary>
    public override int GetHashCode() => isSome ? EqualityComparer<A>.Default.GetHashCode(value) : 0;
    public override string ToString() => isSome ? $"Some({value})" : "None";

    public IEnumerator<A> GetEnumerator() {
      if (isSome) yield return value;
    }
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  /// `F.none_`: turns into None of the type that is wanted.
  public struct OptionNone {}

  public static class OptionExts {
    /// <summary>
    /// Wraps null too: ((string) null).some() is Some(null), not None.
    /// </summary>
    public static Option<A> some<A>(this A a) => new Option<A>(a);
    public static Option<A> opt<A>(this A a) where A : class => a == null ? Option<A>.None : new Option<A>(a);
    public static A getOrNull<A>(this Option<A> opt) where A : class => opt.isSome ? opt.__unsafeGetValue : null;
    /// <summary>
    /// Some(None) and None both flatten to None.
    /// </summary>
    public static Option<A> flatten<A>(this Option<Option<A>> opt) => opt.isSome ? opt.__unsafeGetValue : Option<A>.None;
  }
}
