/*
 * Plain data types with only settable properties and no logic. WeldaVioClient serializes requests
 * from them and deserializes answers into them with web JSON defaults, so property names travel in
 * camelCase. LoginOperationResult extends OperationResult with the user, the token and a
 * two-factor flag, and UpdateItemAlertDto reuses every field of AddItemAlertDto. An Item carries
 * its own double quotes plus a list of decimal Price quotes, and an Alert holds ItemId and RateId
 * numbers beside its threshold.
 */
using System;
using System.Collections.Generic;

namespace WeldaVio.SDK
{
    /// <summary>
    /// The API's data: what the REST calls send and return and what the updates hub pushes.
    /// </summary>
    public class OperationResult
    {
        public bool IsSucceeded { get; set; }

        /// <summary>
        /// WeldaVioClient reads this field on failed responses: an error body that parses to an
        /// OperationResult with a non-null Message makes it throw
        /// ApiException&lt;OperationResult&gt; instead of plain ApiException.
        /// </summary>
        public string Message { get; set; }
    }

    public class TokenResult
    {
        public string Token { get; set; }
    }

    public class LoginOperationResult : OperationResult
    {
        public ApplicationUserDto User { get; set; }

        public TokenResult TokenResult { get; set; }

        /// <summary>
        /// Nullable, so it stays null when the JSON leaves it out or sends null.
        /// </summary>
        public bool? RequiresTwoFactor { get; set; }
    }

    public class ApplicationUserDto
    {
        public string Id { get; set; }

        public bool TwoFactorEnabled { get; set; }

        public long? PreferredCurrency { get; set; }
    }

    public class LoginModel
    {
        public string Email { get; set; }

        public string Password { get; set; }

        public bool RememberMe { get; set; }
    }

    public class RegisterModel
    {
        public string FullName { get; set; }

        public string Email { get; set; }

        public string Country { get; set; }

        public string PhoneNumber { get; set; }

        public string Password { get; set; }

        public string ConfirmPassword { get; set; }
    }

    public class RegisterResult
    {
        public string UserId { get; set; }

        public bool OtpRequired { get; set; }
    }

    public class ResetPasswordResult
    {
        public string UserId { get; set; }
    }

    public class UpdateTwoFactorRequest
    {
        public string UserId { get; set; }

        public bool EnableTwoFactor { get; set; }
    }

    public class Rate
    {
        public long Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Under the IsMultiply rule, a base price of 2.0 and an ExchangeRate of 4 give 8 when
        /// IsMultiply is true and 0.5 when it is false.
        /// </summary>
        public double ExchangeRate { get; set; }

        /// <summary>
        /// True: a price in this rate is the base price times ExchangeRate; false: divided by it.
        /// </summary>
        public bool IsMultiply { get; set; }
    }

    /// <summary>
    /// Quotes here are decimal, while Item's own Bid, Ask, High and Low are double.
    /// </summary>
    public class Price
    {
        public long RateId { get; set; }

        public decimal Bid { get; set; }

        public decimal Ask { get; set; }

        public decimal High { get; set; }

        public decimal Low { get; set; }
    }

    public class Item
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public int Digits { get; set; }

        public double Bid { get; set; }

        public double Ask { get; set; }

        public double High { get; set; }

        public double Low { get; set; }

        public DateTimeOffset LastQuoteTime { get; set; }

        /// <summary>
        /// Starts as an empty list, so a new Item never has null Prices; a JSON answer that sends
        /// null for it still sets null.
        /// </summary>
        public ICollection<Price> Prices { get; set; } = new List<Price>();
    }

    public class Candle
    {
        public DateTimeOffset Time { get; set; }

        public double Open { get; set; }

        public double High { get; set; }

        public double Low { get; set; }

        public double Close { get; set; }
    }

    /// <summary>
    /// _0 ask above, _1 ask below, _2 bid above, _3 bid below the threshold.
    /// </summary>
    public enum AlertType
    {
        _0 = 0,
        _1 = 1,
        _2 = 2,
        _3 = 3,
    }

    public class Alert
    {
        public long Id { get; set; }

        public string UserId { get; set; }

        public long ItemId { get; set; }

        public long RateId { get; set; }

        public AlertType Type { get; set; }

        public double Threshold { get; set; }

        public bool IsActive { get; set; }

        public string Message { get; set; }

        public DateTimeOffset? TriggeredAt { get; set; }
    }

    /// <summary>
    /// Alert's fields without Id and TriggeredAt, sent as the body of AlertsPOSTAsync.
    /// </summary>
    public class AddItemAlertDto
    {
        public string UserId { get; set; }

        public long ItemId { get; set; }

        public long RateId { get; set; }

        public AlertType Type { get; set; }

        public double Threshold { get; set; }

        public bool IsActive { get; set; }

        public string Message { get; set; }
    }

    /// <summary>
    /// Adds nothing, so it serializes exactly like AddItemAlertDto; AlertsPUTAsync carries the
    /// alert's id in the URL instead.
    /// </summary>
    public class UpdateItemAlertDto : AddItemAlertDto
    {
    }
}
