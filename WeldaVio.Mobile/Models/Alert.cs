/*
 * Wraps an SDK alert, together with the symbol and rate it refers to, as a bindable view model. It
 * turns the raw fields into display text (Description, Image, HitTime, CurrentPriceDesc) and
 * raises PropertyChanged through SetProperty. The constructor and Update both copy the SDK fields,
 * then set Item and Rate, then Type, because the Type setter reads Threshold and Rate.Name and the
 * CurrentPrice setter reads Item.Digits. Each instance keeps one handler, stored in itemChanged,
 * on its symbol's PropertyChanged. That handler reloads CurrentPrice from the symbol's PriceCache
 * entry for the rate when Ask or Bid changes, and Update detaches it before attaching a new one.
 */
using WeldaVio.SDK;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace WeldaVio.Models
{
    public class Alert : INotifyPropertyChanged
    {
        /// <summary>
        /// Return Alert View model representation of <see cref="SDK.Alert"/>
        /// </summary>
        /// <param name="itemAlert">source</param>
        /// <param name="rate">rate information for the alert</param>
        /// <param name="symbol">symbol information for the alert</param>
        /// <returns>new Alert</returns>
        public Alert(SDK.Alert itemAlert, SDK.Rate rate, Symbol symbol)
        {
            // All three arguments are required because the symbol and rate are dereferenced below
            // for prices, digits and the rate name.
            if (itemAlert == null)
                throw new ArgumentNullException(nameof(itemAlert));
            if (rate == null)
                throw new ArgumentNullException(nameof(rate));
            if (symbol == null)
                throw new ArgumentNullException(nameof(symbol));

            // Backing fields are written directly, so these copies raise no PropertyChanged; no
            // handler can be attached to this new instance yet anyway.
            id = itemAlert.Id;
            itemID = itemAlert.ItemId;
            rateId = itemAlert.RateId;
            threshold = itemAlert.Threshold;
            isActive = itemAlert.IsActive;
            message = itemAlert.Message;
            userId = itemAlert.UserId;

            Item = symbol;
            Rate = rate;
            // Image holds an image name: "bell" for an active alert and "bell_not_active" once it
            // is no longer active.
            Image = itemAlert.IsActive ? "bell" : "bell_not_active";
            // An inactive alert shows when it fired, with TriggeredAt formatted by its default
            // ToString; an active alert shows an empty string.
            HitTime = itemAlert.IsActive ? string.Empty : string.Format("Hit at {0}", itemAlert.TriggeredAt);

            // Type is set after Threshold and Rate because its setter builds Description from
            // them; a value outside the four known kinds gives "Undefined".
            Type = (AlertType)itemAlert.Type;

            // Ask-based kinds start from the cached ask for this rate and bid-based kinds from the
            // cached bid; any other kind leaves CurrentPrice at 0. Unlike the handler below, a
            // failing PriceCache lookup here is not caught and surfaces from the constructor.
            if (Type == AlertType.AskPriceAbove || Type == AlertType.AskPriceBelow)
            {
                CurrentPrice = Item.PriceCache[rate.Id].Ask;
            }

            if (Type == AlertType.BidPriceAbove || Type == AlertType.BidPriceBelow)
            {
                CurrentPrice = Item.PriceCache[rate.Id].Bid;
            }

            // The handler captures the rate argument, not the Rate property, so it keeps reading
            // the rate passed at construction. The subscription also keeps this alert alive as
            // long as the symbol lives; Update replaces it.
            Item.PropertyChanged += itemChanged = (sender, args) =>
            {
                // Any exception from the cache lookup or the setters is swallowed, so a price
                // notification never throws back into the symbol that raised it, and the shown
                // price simply stays as it was.
                try
                {
                    // Only "Ask" and "Bid" notifications matter, and each one only for the alert
                    // kinds that watch that side; every other property name is ignored.
                    if (args.PropertyName == "Ask")
                    {
                        if (Type == AlertType.AskPriceAbove || Type == AlertType.AskPriceBelow)
                        {
                            CurrentPrice = Item.PriceCache[rate.Id].Ask;
                        }
                    }
                    else if (args.PropertyName == "Bid")
                    {
                        if (Type == AlertType.BidPriceAbove || Type == AlertType.BidPriceBelow)
                        {
                            CurrentPrice = Item.PriceCache[rate.Id].Bid;
                        }
                    }
                }
                catch
                { }
            };
        }

        /// <summary>
        /// Refreshes from a newer SDK alert without changing ID. The PropertyChanged handler on the
        /// old symbol is replaced by one on the new symbol for the new rate. CurrentPrice is not
        /// recomputed here until the next Ask or Bid change.
        /// </summary>
        public void Update(SDK.Alert itemAlert, SDK.Rate rate, Symbol symbol)
        {
            // ID is left untouched, so the alert keeps its identity; these setters raise
            // PropertyChanged only for values that actually differ.
            ItemID = itemAlert.ItemId;
            RateId = itemAlert.RateId;
            Threshold = itemAlert.Threshold;
            IsActive = itemAlert.IsActive;
            Message = itemAlert.Message;
            UserId = itemAlert.UserId;

            // Detaching from the old symbol first stops it from driving this alert's price, and it
            // keeps a single handler when the same symbol is passed in again.
            Item.PropertyChanged -= itemChanged;
            Item = symbol;
            Rate = rate;
            Image = itemAlert.IsActive ? "bell" : "bell_not_active";
            HitTime = itemAlert.IsActive ? string.Empty : string.Format("Hit at {0}", itemAlert.TriggeredAt);

            // Type is set after Threshold and Rate are refreshed, so Description uses the new
            // values; the setter rebuilds Description even when Type itself is unchanged.
            Type = (AlertType)itemAlert.Type;

            // This handler filters and swallows exceptions the same way as the constructor's, but
            // it captures the new rate argument.
            Item.PropertyChanged += itemChanged = (sender, args) =>
            {
                try
                {
                    if (args.PropertyName == "Ask")
                    {
                        if (Type == AlertType.AskPriceAbove || Type == AlertType.AskPriceBelow)
                        {
                            CurrentPrice = Item.PriceCache[rate.Id].Ask;
                        }
                    }
                    else if (args.PropertyName == "Bid")
                    {
                        if (Type == AlertType.BidPriceAbove || Type == AlertType.BidPriceBelow)
                        {
                            CurrentPrice = Item.PriceCache[rate.Id].Bid;
                        }
                    }
                }
                catch
                { }
            };
        }

        /// <summary>
        /// Holds the delegate currently attached to Item.PropertyChanged, so Update can remove
        /// exactly that handler.
        /// </summary>
        PropertyChangedEventHandler itemChanged;

        decimal currentPrice;
        public decimal CurrentPrice
        {
            get => currentPrice;
            set
            {
                // Digits is used as the number of decimal places of an "N" format: with Digits 5,
                // a price of 1.2345 becomes "1.23450" in the current culture's separators. The
                // text is refreshed on every set, even when SetProperty then finds the value
                // unchanged, and Item must already be assigned.
                CurrentPriceDesc = value.ToString(string.Format("N{0}", Item.Digits));
                SetProperty(ref currentPrice, value, nameof(CurrentPrice));
            }
        }

        string currentPricedesc;
        public string CurrentPriceDesc
        {
            get => currentPricedesc;
            set => SetProperty(ref currentPricedesc, value, nameof(CurrentPriceDesc));
        }

        string description;
        public string Description
        {
            get => description;
            set => SetProperty(ref description, value, nameof(Description));
        }

        string hitTime;
        public string HitTime
        {
            get => hitTime;
            set => SetProperty(ref hitTime, value, nameof(HitTime));
        }

        long id;
        public long ID
        {
            get => id;
            set => SetProperty(ref id, value, nameof(ID));
        }

        string image;
        public string Image
        {
            get => image;
            set => SetProperty(ref image, value, nameof(Image));
        }

        bool isActive;
        public bool IsActive
        {
            get => isActive;
            set => SetProperty(ref isActive, value, nameof(IsActive));
        }

        public Symbol Item { get; internal set; }

        long itemID;
        public long ItemID
        {
            get => itemID;
            set => SetProperty(ref itemID, value, nameof(ItemID));
        }

        string message;
        public string Message
        {
            get => message;
            set => SetProperty(ref message, value, nameof(Message));
        }

        public SDK.Rate Rate { get; internal set; }

        long rateId;
        public long RateId
        {
            get => rateId;
            set => SetProperty(ref rateId, value, nameof(RateId));
        }

        double threshold;
        public double Threshold
        {
            get => threshold;
            set => SetProperty(ref threshold, value, nameof(Threshold));
        }

        AlertType type;
        public AlertType Type
        {
            get => type;
            set
            {
                // The result of SetProperty is ignored, so the switch below recomputes Description
                // on every assignment.
                SetProperty(ref type, value, nameof(Type));

                switch (type)
                {
                    case AlertType.AskPriceAbove:
                        // For example, Threshold 1.25 and a rate named R give "Ask greater than
                        // 1.25 R"; the threshold is formatted in the current culture.
                        Description = string.Format("Ask greater than {0} {1}", Threshold, Rate.Name);
                        break;
                    case AlertType.AskPriceBelow:
                        Description = string.Format("Ask less than {0} {1}", Threshold, Rate.Name);
                        break;
                    case AlertType.BidPriceAbove:
                        Description = string.Format("Bid greater than {0} {1}", Threshold, Rate.Name);
                        break;
                    case AlertType.BidPriceBelow:
                        Description = string.Format("Bid less than {0} {1}", Threshold, Rate.Name);
                        break;
                    // Any other value, including an SDK value cast to a number with no named
                    // member, is shown as "Undefined".
                    default:
                        Description = "Undefined";
                        break;
                }
            }
        }

        string userId;
        public string UserId
        {
            get => userId;
            set => SetProperty(ref userId, value, nameof(UserId));
        }

        #region INotifyPropertyChanged

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The setters here pass the name explicitly; CallerMemberName supplies it only when the
        /// argument is omitted.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this,
                new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName] string propertyName = "",
            bool raisePropertyChanged = true)
        {
            // Uses T's default equality, so assigning an equal value returns false and raises
            // nothing; passing raisePropertyChanged false stores the value silently.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;

            if (raisePropertyChanged)
                OnPropertyChanged(propertyName);

            return true;
        }

        #endregion INotifyPropertyChanged
    }
}
