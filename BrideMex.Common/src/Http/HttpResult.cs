/*
 * Represents the outcome of an HTTP call as a success or a failure, each with a status code fixed
 * at construction. HttpResult<TError> holds the status code, the intentional flag and factory
 * methods; HttpResult<TValue,TError> adds a payload type, and its success variant carries a
 * non-null Value while every failure variant carries a non-null Error. Callers branch through the
 * IsSuccess and IsFailed overloads, whose NotNullWhen attributes tell the compiler which out
 * argument is set, and convert through Map and MapError, which keep the status code and run the
 * error transform only on failures. Implicit operators move a failure between the value-less and
 * value-typed forms.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net;

namespace BrideMex.Common.Http
{
    /// <summary>
    /// Abstract base for results without a payload; the concrete subclass decides success or
    /// failure by its type, not by inspecting StatusCode.
    /// </summary>
    public abstract class HttpResult<TError> : IHttpResult<TError> where TError : class
    {
        public HttpStatusCode StatusCode { get; }

        /// <summary>
        /// Defaults to false and can be changed after construction, so one result may report
        /// different API codes over its lifetime; the setter and the fluent methods below all write
        /// this same flag.
        /// </summary>
        public bool IsStatusCodeIntentional { get; set; }

        /// <summary>
        /// Maps an unintended 401 to 500 and passes everything else through: 401 with the flag
        /// false returns 500, 401 with the flag true returns 401, and 404 returns 404 either way.
        /// </summary>
        public HttpStatusCode GetApiStatusCode()
        {
            if (!IsStatusCodeIntentional && StatusCode == HttpStatusCode.Unauthorized)
            {
                return HttpStatusCode.InternalServerError;
            }
            return StatusCode;
        }

        /// <summary>
        /// Mutates and returns this same instance so it can be chained onto a factory call, e.g.
        /// Forbidden(err) followed by this; no copy is made.
        /// </summary>
        public HttpResult<TError> StatusCodeIsIntentional()
        {
            IsStatusCodeIntentional = true;
            return this;
        }

        public HttpResult<TError> StatusCodeIsNotIntentional()
        {
            IsStatusCodeIntentional = false;
            return this;
        }

        protected HttpResult(HttpStatusCode statusCode)
        {
            StatusCode = statusCode;
        }

        /// <summary>
        /// Casts to int and tests the inclusive 2xx range: 200 and 299 pass, while 199, 302 and 404
        /// do not.
        /// </summary>
        public static bool IsSuccessCode(HttpStatusCode statusCode)
        {
            int statusCodeNumber = (int)statusCode;
            return statusCodeNumber is >= 200 and <= 299;
        }

        /// <summary>
        /// Ok uses 200, while NoContent goes through the parameterless constructor, which uses 204.
        /// </summary>
        public static HttpSuccessResult<TError> Ok() => new(HttpStatusCode.OK);
        public static HttpSuccessResult<TError> NoContent() => new();

        /// <summary>
        /// Each fixed-code factory rejects a null error here with ArgumentNullException before
        /// constructing; the failed-result constructor enforces the same rule for direct callers.
        /// </summary>
        public static HttpFailedResult<TError> BadRequest(TError error)
        {
            ArgumentNullException.ThrowIfNull(error);
            return new HttpFailedResult<TError>(HttpStatusCode.BadRequest, error);
        }

        public static HttpFailedResult<TError> NotFound(TError error)
        {
            ArgumentNullException.ThrowIfNull(error);
            return new HttpFailedResult<TError>(HttpStatusCode.NotFound, error);
        }

        public static HttpFailedResult<TError> Forbidden(TError error)
        {
            ArgumentNullException.ThrowIfNull(error);
            return new HttpFailedResult<TError>(HttpStatusCode.Forbidden, error);
        }

        public static HttpFailedResult<TError> InternalServerError(TError error)
        {
            ArgumentNullException.ThrowIfNull(error);
            return new HttpFailedResult<TError>(HttpStatusCode.InternalServerError, error);
        }

        public static HttpFailedResult<TError> ServiceUnavailable(TError error)
        {
            ArgumentNullException.ThrowIfNull(error);
            return new HttpFailedResult<TError>(HttpStatusCode.ServiceUnavailable, error);
        }

        /// <summary>
        /// Only 2xx codes are rejected, so a code such as 302 or 418 is accepted as a failure; the
        /// status is checked before the error, so 200 with a null error throws
        /// ArgumentOutOfRangeException rather than ArgumentNullException.
        /// </summary>
        public static HttpFailedResult<TError> Failed(HttpStatusCode status, TError error)
        {
            if (IsSuccessCode(status))
            {
                throw new ArgumentOutOfRangeException(nameof(status), status, $"code {status} is successful outcome. it should be within 400 and 599 inclusive");
            }
            ArgumentNullException.ThrowIfNull(error);
            return new HttpFailedResult<TError>(status, error);
        }

        #region interface

        /// <summary>
        /// Fixed by the concrete subclass rather than computed from StatusCode.
        /// </summary>
        public abstract bool IsSuccessStatusCode { get; }

        public abstract bool IsSuccess();

        /// <summary>
        /// Yields null on success and the stored Error on failure; the NotNullWhen(false) contract
        /// holds because a failure's Error is never null.
        /// </summary>
        public abstract bool IsSuccess([NotNullWhen(false)] out TError? status);

        /// <summary>
        /// On failure the out argument is the same object, not a copy, so flag changes made through
        /// it affect this result.
        /// </summary>
        public abstract bool IsSuccess([NotNullWhen(false)] out HttpFailedResult<TError>? error);

        public abstract bool IsFailed();

        public abstract bool IsFailed([NotNullWhen(true)] out TError? status);

        public abstract bool IsFailed([NotNullWhen(true)] out HttpFailedResult<TError>? error);

        /// <summary>
        /// The status code is copied to a new result and the transform runs only on failures;
        /// IsStatusCodeIntentional is not copied, so the new result starts with false, e.g. an
        /// intentional 401 yields 500 from GetApiStatusCode after mapping.
        /// </summary>
        public abstract HttpResult<TTargetError> MapError<TTargetError>(Func<TError, TTargetError> transformError) where TTargetError : class;

        #endregion
    }

    //=================================

    public class HttpSuccessResult<TError> : HttpResult<TError> where TError : class
    {
        public override bool IsSuccessStatusCode => true;

        /// <summary>
        /// Uses 204, which is why NoContent needs no argument.
        /// </summary>
        public HttpSuccessResult() : base(HttpStatusCode.NoContent)
        {

        }

        /// <summary>
        /// //where statusCode is 2xx.
        /// </summary>
        /// <param name="statusCode"></param>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        /// <exception cref="ArgumentNullException"></exception>
        public HttpSuccessResult(HttpStatusCode statusCode) : base(statusCode)
        {
            // The range check runs after the base constructor has stored the code, so an invalid
            // code such as 404 throws before the object can be used.
            if (!IsSuccessCode(statusCode))
            {
                throw new ArgumentOutOfRangeException(nameof(statusCode), statusCode, $"Code {statusCode} is not successful outcome. It should be within 200 and 299 inclusive");
            }

        }

        #region interface

        public override bool IsSuccess()
        {
            return true;
        }

        /// <summary>
        /// There are no additional objects when the call works
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public override bool IsSuccess([NotNullWhen(false)] out TError? status)
        {
            // Always null because a success has no error; returning true satisfies
            // NotNullWhen(false).
            status = null;
            return true;
        }

        /// <summary>
        /// There are no additional objects when the call works
        /// </summary>
        /// <param name="error"></param>
        /// <returns></returns>
        public override bool IsSuccess([NotNullWhen(false)] out HttpFailedResult<TError>? error)
        {
            error = null;
            return true;
        }

        public override bool IsFailed()
        {
            return false;
        }

        public override bool IsFailed([NotNullWhen(true)] out TError? status)
        {
            status = null;
            return false;
        }

        public override bool IsFailed([NotNullWhen(true)] out HttpFailedResult<TError>? error)
        {
            error = null;
            return false;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <typeparam name="TTargetError"></typeparam>
        /// <param name="transformError"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public override HttpResult<TTargetError> MapError<TTargetError>(Func<TError, TTargetError> transformError)
        {
            // The transform is required but never invoked, since a success has no error to
            // convert; only the status code moves to the new result.
            if (transformError == null)
            {
                throw new ArgumentNullException(nameof(transformError));
            }
            return new HttpSuccessResult<TTargetError>(base.StatusCode);
        }

        #endregion
    }

    //=================================

    public class HttpFailedResult<TError> : HttpResult<TError> where TError : class
    {
        public override bool IsSuccessStatusCode => false;

        /// <summary>
        /// Never null, because the constructor throws ArgumentNullException for a null error.
        /// </summary>
        public TError Error { get; }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="statusCode"></param>
        /// <param name="error"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public HttpFailedResult(HttpStatusCode statusCode, TError error) : base(statusCode)
        {
            Error = error ?? throw new ArgumentNullException(nameof(error));
        }

        #region interface

        public override bool IsSuccess()
        {
            return false;
        }

        public override bool IsSuccess([NotNullWhen(false)] out TError? status)
        {
            status = Error;
            return false;
        }

        public override bool IsSuccess([NotNullWhen(false)] out HttpFailedResult<TError>? error)
        {
            error = this;
            return false;
        }

        public override bool IsFailed()
        {
            return true;
        }

        public override bool IsFailed([NotNullWhen(true)] out TError? status)
        {
            status = Error;
            return true;
        }

        public override bool IsFailed([NotNullWhen(true)] out HttpFailedResult<TError>? error)
        {
            error = this;
            return true;
        }

        public override HttpResult<TTargetError> MapError<TTargetError>(Func<TError, TTargetError> transformError)
        {
            if (transformError == null)
            {
                throw new ArgumentNullException(nameof(transformError));
            }
            // The transform runs exactly once; if it returns null, the new failed result's
            // constructor throws ArgumentNullException.
            return new HttpFailedResult<TTargetError>(base.StatusCode, transformError(Error));
        }

        #endregion
    }

    //=================================

    public abstract class HttpResult<TValue, TError> : HttpResult<TError>, IHttpResult<TValue, TError> where TValue : class where TError : class
    {
        /// <summary>
        /// True with Value on success; false with null on failure, where the error must be read
        /// through another overload.
        /// </summary>
        public abstract bool IsSuccess([NotNullWhen(true)] out TValue? result);

        public abstract bool IsSuccess([NotNullWhen(true)] out TValue? result, [NotNullWhen(false)] out TError? error);

        /// <summary>
        /// On failure the error and status code are rewrapped as a failure of another value type
        /// TTarget, so a caller can return it from a method with a different result type; on
        /// success it is null.
        /// </summary>
        public abstract bool IsSuccess<TTarget>([NotNullWhen(true)] out TValue? result, [NotNullWhen(false)] out HttpFailedResult<TTarget, TError>? failed) where TTarget : class;

        /// <summary>
        /// Reports both sides at once: a success sets result and returns false, a failure sets
        /// error and returns true.
        /// </summary>
        public abstract bool IsFailed([NotNullWhen(false)] out TValue? result, [NotNullWhen(true)] out TError? error);

        public abstract bool IsFailed<TTarget>([NotNullWhen(false)] out TValue? result, [NotNullWhen(true)] out HttpFailedResult<TTarget, TError>? failed) where TTarget : class;

        /// <summary>
        /// Keeps TError and the status code; only the value is transformed, and only on success.
        /// </summary>
        public abstract HttpResult<TTarget, TError> Map<TTarget>(Func<TValue, TTarget> transformValue) where TTarget : class;

        public abstract HttpResult<TTarget, TTargetError> Map<TTarget, TTargetError>(Func<TValue, TTarget> transformValue, Func<TError, TTargetError> transformError) where TTarget : class where TTargetError : class;


        /// <summary>
        /// Hides the base method with the same effect but returns the two-parameter type, so
        /// chaining keeps TValue; through an HttpResult&lt;TError&gt; reference the base version
        /// runs instead and returns the narrower type.
        /// </summary>
        public new HttpResult<TValue, TError> StatusCodeIsIntentional()
        {
            IsStatusCodeIntentional = true;
            return this;
        }

        public new HttpResult<TValue, TError> StatusCodeIsNotIntentional()
        {
            IsStatusCodeIntentional = false;
            return this;
        }

        /// <summary>
        /// Always 200; the two-argument HttpSuccessResult constructor is needed for other 2xx
        /// codes.
        /// </summary>
        public static HttpSuccessResult<TValue, TError> Ok(TValue value)
        {
            ArgumentNullException.ThrowIfNull(value);
            return new HttpSuccessResult<TValue, TError>(value);
        }

        public static HttpFailedResult<TValue, TError> BadRequest(TError error)
        {
            ArgumentNullException.ThrowIfNull(error);
            return new HttpFailedResult<TValue, TError>(HttpStatusCode.BadRequest, error);
        }

        public static HttpFailedResult<TValue, TError> NotFound(TError error)
        {
            ArgumentNullException.ThrowIfNull(error);
            return new HttpFailedResult<TValue, TError>(HttpStatusCode.NotFound, error);
        }

        public static HttpFailedResult<TValue, TError> Forbidden(TError error)
        {
            ArgumentNullException.ThrowIfNull(error);
            return new HttpFailedResult<TValue, TError>(HttpStatusCode.Forbidden, error);
        }

        public static HttpFailedResult<TValue, TError> InternalServerError(TError error)
        {
            ArgumentNullException.ThrowIfNull(error);
            return new HttpFailedResult<TValue, TError>(HttpStatusCode.InternalServerError, error);
        }

        public static HttpFailedResult<TValue, TError> ServiceUnavailable(TError error)
        {
            ArgumentNullException.ThrowIfNull(error);
            return new HttpFailedResult<TValue, TError>(HttpStatusCode.ServiceUnavailable, error);
        }

        /// <summary>
        /// Same rule as the value-less Failed: only 2xx is refused, and the status check comes
        /// before the null check.
        /// </summary>
        public static HttpFailedResult<TValue, TError> Failed(HttpStatusCode status, TError error)
        {
            if (IsSuccessCode(status))
            {
                throw new ArgumentOutOfRangeException(nameof(status), status, $"Code {status} is not failed outcome. It should be within 400 and 599 inclusive");
            }
            ArgumentNullException.ThrowIfNull(error);
            return new HttpFailedResult<TValue, TError>(status, error);
        }

        /// <summary>
        /// Protected so only the success and failure subclasses can be created; it adds no checks
        /// of its own.
        /// </summary>
        protected HttpResult(HttpStatusCode statusCode) : base(statusCode) { }
    }

    //--------------------------------

    /// <summary>
    /// Http Success
    /// </summary>
    public class HttpSuccessResult<TValue, TError> : HttpResult<TValue, TError> where TValue : class where TError : class
    {
        public override bool IsSuccessStatusCode => true;

        /// <summary>
        /// Non-null for every instance, since both constructors throw on a null value.
        /// </summary>
        public TValue Value { get; }

        /// <summary>
        /// Fixes the code at 200 and refuses a null value.
        /// </summary>
        public HttpSuccessResult(TValue value) : base(HttpStatusCode.OK)
        {
            Value = value ?? throw new ArgumentNullException(nameof(value));
        }

        /// <summary>
        /// where statusCode is 2xx.
        /// </summary>
        /// <param name="statusCode"></param>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        /// <exception cref="ArgumentNullException"></exception>
        public HttpSuccessResult(HttpStatusCode statusCode, TValue value) : base(statusCode)
        {
            // Order decides which exception a caller sees: the base stores the code, then a
            // non-2xx code throws ArgumentOutOfRangeException before the value is checked for
            // null.
            if (!IsSuccessCode(statusCode))
            {
                throw new ArgumentOutOfRangeException(nameof(statusCode), statusCode, $"Code {statusCode} is not successful outcome. It should be within 200 and 299 inclusive");
            }
            Value = value ?? throw new ArgumentNullException(nameof(value));
        }

        #region interface

        public override bool IsSuccess()
        {
            return true;
        }

        public override bool IsSuccess([NotNullWhen(false)] out TError? status)
        {
            status = null;
            return true;
        }

        public override bool IsSuccess([NotNullWhen(false)] out HttpFailedResult<TError>? error)
        {
            error = null;
            return true;
        }

        public override bool IsFailed()
        {
            return false;
        }

        public override bool IsFailed([NotNullWhen(true)] out TError? status)
        {
            status = null;
            return false;
        }

        public override bool IsFailed([NotNullWhen(true)] out HttpFailedResult<TError>? error)
        {
            error = null;
            return false;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <typeparam name="TTargetError"></typeparam>
        /// <param name="transformError"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public override HttpResult<TTargetError> MapError<TTargetError>(Func<TError, TTargetError> transformError)
        {
            if (transformError == null)
            {
                throw new ArgumentNullException(nameof(transformError));
            }
            // Returns the value-less success type, so Value is dropped and only the status code
            // survives, e.g. a 201 stays 201.
            return new HttpSuccessResult<TTargetError>(base.StatusCode);
        }

        public override bool IsSuccess([NotNullWhen(true)] out TValue result)
        {
            result = Value;
            return true;
        }

        public override bool IsSuccess([NotNullWhen(true)] out TValue result, [NotNullWhen(false)] out TError error)
        {
            result = Value;
            error = null;
            return true;
        }

        public override bool IsSuccess<TTarget>([NotNullWhen(true)] out TValue result, [NotNullWhen(false)] out HttpFailedResult<TTarget, TError>? failed)
        {
            result = Value;
            failed = null;
            return true;
        }

        /// <summary>
        /// Although the call reports no failure, result still receives Value, so callers can read
        /// it in the false branch.
        /// </summary>
        public override bool IsFailed([NotNullWhen(false)] out TValue result, [NotNullWhen(true)] out TError error)
        {
            result = Value;
            error = null;
            return false;
        }

        public override bool IsFailed<TTarget>([NotNullWhen(false)] out TValue result, [NotNullWhen(true)] out HttpFailedResult<TTarget, TError>? failed)
        {
            result = Value;
            failed = null;
            return false;
        }

        public override HttpResult<TTarget, TError> Map<TTarget>(Func<TValue, TTarget> transformValue)
        {
            ArgumentNullException.ThrowIfNull(transformValue);
            // The original code is kept, e.g. 201 stays 201; a transform that returns null makes
            // the constructor throw ArgumentNullException.
            return new HttpSuccessResult<TTarget, TError>(StatusCode, transformValue(Value));
        }

        public override HttpResult<TTarget, TTargetError> Map<TTarget, TTargetError>(Func<TValue, TTarget> transformValue, Func<TError, TTargetError> transformError)
        {
            // Both transforms must be non-null even though a success only calls transformValue.
            ArgumentNullException.ThrowIfNull(transformError);
            ArgumentNullException.ThrowIfNull(transformValue);
            return new HttpSuccessResult<TTarget, TTargetError>(StatusCode, transformValue(Value));
        }
        #endregion
    }


    //--------------------------------

    public class HttpFailedResult<TValue, TError> : HttpResult<TValue, TError> where TValue : class where TError : class
    {
        public override bool IsSuccessStatusCode => false;

        public TError Error { get; }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="statusCode"></param>
        /// <param name="error"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public HttpFailedResult(HttpStatusCode statusCode, TError error) : base(statusCode)
        {
            Error = error ?? throw new ArgumentNullException(nameof(error));
        }

        #region interface
        public override bool IsSuccess()
        {
            return false;
        }

        public override bool IsSuccess([NotNullWhen(false)] out TError? status)
        {
            status = Error;
            return false;
        }

        public override bool IsSuccess([NotNullWhen(false)] out HttpFailedResult<TError>? error)
        {
            error = this;
            return false;
        }

        public override bool IsFailed()
        {
            return true;
        }

        public override bool IsFailed([NotNullWhen(true)] out TError? status)
        {
            status = Error;
            return true;
        }

        public override bool IsFailed([NotNullWhen(true)] out HttpFailedResult<TError>? error)
        {
            error = this;
            return true;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <typeparam name="TTargetError"></typeparam>
        /// <param name="transformError"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public override HttpResult<TTargetError> MapError<TTargetError>(Func<TError, TTargetError> transformError)
        {
            if (transformError == null)
            {
                throw new ArgumentNullException(nameof(transformError));
            }
            // Produces the value-less failure type, carrying the same status code and the
            // transformed error.
            return new HttpFailedResult<TTargetError>(base.StatusCode, transformError(Error));
        }

        public override bool IsSuccess([NotNullWhen(true)] out TValue result)
        {
            result = null;
            return false;
        }

        public override bool IsSuccess([NotNullWhen(true)] out TValue result, [NotNullWhen(false)] out TError error)
        {
            result = null;
            error = Error;
            return false;
        }

        public override bool IsSuccess<TTarget>([NotNullWhen(true)] out TValue result, [NotNullWhen(false)] out HttpFailedResult<TTarget, TError>? failed)
        {
            result = null;
            // Allocates a new failure on every call; it shares Error with this one but has its own
            // intentional flag, which starts false.
            failed = new HttpFailedResult<TTarget, TError>(StatusCode, Error);
            return false;
        }

        /// <summary>
        /// Mirror of the success case: error receives the stored Error and result is null.
        /// </summary>
        public override bool IsFailed([NotNullWhen(false)] out TValue result, [NotNullWhen(true)] out TError error)
        {
            result = null;
            error = Error;
            return true;
        }

        public override bool IsFailed<TTarget>([NotNullWhen(false)] out TValue result, [NotNullWhen(true)] out HttpFailedResult<TTarget, TError>? failed)
        {
            result = null;
            failed = new HttpFailedResult<TTarget, TError>(StatusCode, Error);
            return true;
        }

        public override HttpResult<TTarget, TError> Map<TTarget>(Func<TValue, TTarget> transformValue)
        {
            ArgumentNullException.ThrowIfNull(transformValue);
            // transformValue is required but not invoked because there is no value; the error
            // object is carried over unchanged under the new value type.
            return new HttpFailedResult<TTarget, TError>(StatusCode, Error);
        }

        public override HttpResult<TTarget, TTargetError> Map<TTarget, TTargetError>(Func<TValue, TTarget> transformValue, Func<TError, TTargetError> transformError)
        {
            ArgumentNullException.ThrowIfNull(transformError);
            ArgumentNullException.ThrowIfNull(transformValue);
            // Only transformError is invoked here; a null from it makes the constructor throw.
            return new HttpFailedResult<TTarget, TTargetError>(StatusCode, transformError(Error));
        }
        #endregion

        //--------------------------------

        public static implicit operator HttpFailedResult<TError>(HttpFailedResult<TValue, TError> value)
        {
            // Builds a new value-less failure with the same code and error; the intentional flag
            // is not copied.
            ArgumentNullException.ThrowIfNull(value);
            return new HttpFailedResult<TError>(value.StatusCode, value.Error);
        }

        public static implicit operator HttpFailedResult<TValue, TError>(HttpFailedResult<TError> value)
        {
            // The reverse conversion, likewise a new object whose intentional flag starts false.
            ArgumentNullException.ThrowIfNull(value);
            return new HttpFailedResult<TValue, TError>(value.StatusCode, value.Error);
        }
    }
}
