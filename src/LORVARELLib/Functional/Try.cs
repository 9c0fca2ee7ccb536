/*
 * Holds either a value or the exception an operation threw, and tells them apart only by whether
 * the exception is null. Try.a runs a function and catches what it throws. map chains further work
 * the same way, carrying an existing exception forward without calling the mapper. fold, value,
 * toEither and getOrLog read the result out.
 */
using System;

namespace com.beltelor.LORVARELLib.Functional {
  /// The value of an operation that may have thrown.
  public struct Try<A> {
    readonly A _value;
    readonly Exception _exception;

    public Try(A value) { _value = value; _exception = null; }
    public Try(Exception ex) { _value = default(A); _exception = ex; }

    /// <summary>
    /// Success depends on the exception alone, so a successful value may itself be null or default.
    /// </summary>
    public bool isSuccess => _exception == null;
    public bool isError => !isSuccess;
    public Exception __unsafeException => _exception;
    public Option<A> value => isSuccess ? _value.some() : Option<A>.None;
    public Option<Exception> exception => isSuccess ? Option<Exception>.None : _exception.some();
    public Option<A> toOption => value;
    public Either<Exception, A> toEither => isSuccess ? Either<Exception, A>.Right(_value) : Either<Exception, A>.Left(_exception);

    public B fold<B>(Fn<A, B> onValue, Fn<Exception, B> onException) => isSuccess ? onValue(_value) : onException(_exception);

    public void voidFold(Act<A> onValue, Act<Exception> onException) {
      if (isSuccess) onValue(_value); else onException(_exception);
    }

    public Try<B> map<B>(Fn<A, B> f) {
      // On an error the mapper is never called, and an exception thrown by the mapper becomes an
      // error Try instead of escaping.
      if (!isSuccess) return new Try<B>(_exception);
      try { return new Try<B>(f(_value)); }
      catch (Exception e) { return new Try<B>(e); }
    }

    /// The value, or None after logging the exception with `message`.
    public Option<A> getOrLog(string message, Logger.ILog log = null) {
      if (isSuccess) return _value.some();
      Logger.ILogExts.error(log ?? Logger.Log.d, message, _exception);
      return Option<A>.None;
    }

    public override string ToString() => isSuccess ? $"Success({_value})" : $"Error({_exception})";
  }

  public static class Try {
    public static Try<A> a<A>(Fn<A> f) {
      try { return new Try<A>(f()); }
      catch (Exception e) { return new Try<A>(e); }
    }
  }
}
