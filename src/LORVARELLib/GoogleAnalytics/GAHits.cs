/*
 * Describes four kinds of analytics hits as immutable objects: events, app views, timings and
 * e-commerce items. Each holds its own fields plus an optional referrer, which defaults to None.
 * withReferrer copies a hit with every field kept and only the referrer replaced; a wrapping
 * client uses this to fill in a default referrer. ToString prints all fields for logs.
 */
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.GoogleAnalytics {
  /// A custom dimension sent along with hits, at its index.
  public interface IDimension : IIndexed { }

  // The hits a Google Analytics client sends. Each may carry the campaign referrer it came from.

  public class GAEvent {
    public readonly string category, action, label;
    public readonly Option<GAReferrer> referrer;

    /// <summary>
    /// Only category is required; action and label stay null when omitted, and ToString prints them
    /// as empty text.
    /// </summary>
    public GAEvent(string category, string action = null, string label = null, Option<GAReferrer> referrer = default(Option<GAReferrer>)) {
      this.category = category;
      this.action = action;
      this.label = label;
      this.referrer = referrer;
    }

    public GAEvent withReferrer(GAReferrer r) => new GAEvent(category, action, label, r.some());
    public override string ToString() => $"{nameof(GAEvent)}({category}, {action}, {label}, {referrer})";
  }

  public class GAAppView {
    public readonly string screenName;
    public readonly Option<GAReferrer> referrer;

    public GAAppView(string screenName, Option<GAReferrer> referrer = default(Option<GAReferrer>)) {
      this.screenName = screenName;
      this.referrer = referrer;
    }

    public GAAppView withReferrer(GAReferrer r) => new GAAppView(screenName, r.some());
    public override string ToString() => $"{nameof(GAAppView)}({screenName}, {referrer})";
  }

  public class GATiming {
    public readonly string category, variable, label;
    /// <summary>
    /// Duration of the timed step; ToString appends "ms", so 250 prints as 250ms.
    /// </summary>
    public readonly long milliseconds;
    public readonly Option<GAReferrer> referrer;

    public GATiming(
      string category, string variable, long milliseconds, string label = null,
      Option<GAReferrer> referrer = default(Option<GAReferrer>)
    ) {
      this.category = category;
      this.variable = variable;
      this.milliseconds = milliseconds;
      this.label = label;
      this.referrer = referrer;
    }

    public GATiming withReferrer(GAReferrer r) => new GATiming(category, variable, milliseconds, label, r.some());
    public override string ToString() => $"{nameof(GATiming)}({category}, {variable}, {milliseconds}ms, {label}, {referrer})";
  }

  /// One line of an e-commerce transaction.
  public class GAItem {
    /// <summary>
    /// transactionId ties this line to its transaction; sku and category stay null unless given.
    /// </summary>
    public readonly string transactionId, name, sku, category;
    /// <summary>
    /// Price of one unit; ToString shows it as price x quantity, e.g. 1.99 x 3.
    /// </summary>
    public readonly double price;
    public readonly int quantity;
    public readonly Option<GAReferrer> referrer;

    public GAItem(
      string transactionId, string name, double price, int quantity, string sku = null, string category = null,
      Option<GAReferrer> referrer = default(Option<GAReferrer>)
    ) {
      this.transactionId = transactionId;
      this.name = name;
      this.price = price;
      this.quantity = quantity;
      this.sku = sku;
      this.category = category;
      this.referrer = referrer;
    }

    public GAItem withReferrer(GAReferrer r) => new GAItem(transactionId, name, price, quantity, sku, category, r.some());
    public override string ToString() => $"{nameof(GAItem)}({transactionId}, {name}, {price} x {quantity}, {sku}, {category}, {referrer})";
  }
}
