// Stand-in for VoxelBusters' native plugins (store, cloud key-value store, game services, sharing,
// alerts). The store answers unpaid: its products come from the game's BillingSettings.txt, a purchase
// fails and a restore finds nothing, unless a test's own call to Billing.RecordPurchaseForTest has
// recorded one (kept in memory only). The cloud store is a file under Application.persistentDataPath.
// Game services sign in a local player (GAME_SERVICES=offline refuses), keep reported scores and
// achievements and print their views; alerts and share sheets print their text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace VoxelBusters.Utility
{
    public static class StringExtensions
    {
        public static string GetPrintableString(this string _string) => _string ?? "NULL";
    }
}

namespace VoxelBusters.NativePlugins.Internal
{
    /// <summary>A small key-value file: one "key TAB value" per line.</summary>
    internal static class KeyValueFile
    {
        public static Dictionary<string, string> Read(string path) =>
            File.Exists(path)
                ? File.ReadAllLines(path).Select(l => l.Split('\t')).Where(f => f.Length == 2).ToDictionary(f => f[0], f => f[1])
                : new Dictionary<string, string>();

        public static void Write(string path, Dictionary<string, string> values)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllLines(path, values.Select(p => p.Key + "\t" + p.Value));
        }
    }
}

namespace VoxelBusters.NativePlugins
{
    using Internal;

    public enum eBillingTransactionState { PURCHASED, FAILED, RESTORED, REFUNDED }
    public enum eBillingTransactionVerificationState { NOT_CHECKED, SUCCESS, FAILED }
    public enum eCloudDataStoreValueChangeReason { SERVER, INITIAL_SYNC, QUOTA_VIOLATION, STORE_ACCOUNT }
    public enum eLeaderboardTimeScope { TODAY, WEEK, ALL_TIME }
    public enum eShareResult { CLOSED }

    public class BillingProduct
    {
        public string ProductIdentifier { get; protected set; }
        public float Price { get; protected set; }
        public string CurrencyCode { get; protected set; }

        internal BillingProduct(string id, float price, string currency)
        {
            ProductIdentifier = id;
            Price = price;
            CurrencyCode = currency;
        }
    }

    public class BillingTransaction
    {
        public string ProductIdentifier { get; protected set; }
        public DateTime TransactionDateUTC { get; protected set; }
        public DateTime TransactionDateLocal { get; protected set; }
        public string TransactionIdentifier { get; protected set; }
        public string TransactionReceipt { get; protected set; }
        public eBillingTransactionState TransactionState { get; protected set; }
        public eBillingTransactionVerificationState VerificationState { get; protected set; }
        public string Error { get; protected set; }

        internal BillingTransaction(string product, eBillingTransactionState state, eBillingTransactionVerificationState verification, string error)
        {
            ProductIdentifier = product;
            TransactionState = state;
            VerificationState = verification;
            Error = error;
            TransactionDateUTC = DateTime.UtcNow;
            TransactionDateLocal = DateTime.Now;
            TransactionIdentifier = error == null ? Guid.NewGuid().ToString("N") : null;
        }
    }

    /// <summary>The products of the game's BillingSettings.txt ("identifier TAB price TAB currency" per line).</summary>
    public class BillingSettings
    {
        public BillingProduct[] Products { get; }

        internal BillingSettings(string path)
        {
            Products = File.ReadAllLines(path).Select(l => l.Split('\t')).Where(f => f.Length == 3)
                .Select(f => new BillingProduct(f[0], float.Parse(f[1], CultureInfo.InvariantCulture), f[2])).ToArray();
        }
    }

    public static class NPSettings
    {
        static BillingSettings billing;

        public static BillingSettings Billing => billing ??= new BillingSettings(Path.Combine(AppContext.BaseDirectory, "BillingSettings.txt"));
    }

    public class Billing
    {
        public delegate void RequestForBillingProductsCompletion(BillingProduct[] _regProductsList, string _error);
        public delegate void BuyProductCompletion(BillingTransaction _transaction);
        public delegate void RestorePurchasesCompletion(BillingTransaction[] _transactions, string _error);

        public static event RequestForBillingProductsCompletion DidFinishRequestForBillingProductsEvent;
        public static event BuyProductCompletion DidFinishProductPurchaseEvent;
        public static event RestorePurchasesCompletion DidFinishRestoringPurchasesEvent;

        static readonly HashSet<string> purchased = new HashSet<string>();

        static Billing() => UnityEngine.Engine.resetHooks += () => purchased.Clear();

        /// <summary>The store answers a purchase or a restore after this many seconds of game time.</summary>
        public const float StoreTime = 1f;

        /// <summary>Only for a test's own call: records a purchase in memory, never in a file or setting.</summary>
        public static void RecordPurchaseForTest(string productIdentifier) => purchased.Add(productIdentifier);

        /// <summary>
        /// Logs the products passed in and hands them back unchanged at once; no store is asked, so
        /// prices and currencies stay those of BillingSettings.txt.
        /// </summary>
        public void RequestForBillingProducts(BillingProduct[] _billingProducts)
        {
            Debug.Log("[store] products: " + string.Join(", ", _billingProducts.Select(p => p.ProductIdentifier + " " + p.Price.ToString(CultureInfo.InvariantCulture) + " " + p.CurrencyCode)));
            DidFinishRequestForBillingProductsEvent?.Invoke(_billingProducts, null);
        }

        public bool IsProductPurchased(BillingProduct _product) => purchased.Contains(_product.ProductIdentifier);

        public void BuyProduct(BillingProduct _product)
        {
            bool paid = purchased.Contains(_product.ProductIdentifier);
            Debug.Log("[store] buy " + _product.ProductIdentifier + ": " + (paid ? "purchased" : "not paid"));
            var transaction = paid
                ? new BillingTransaction(_product.ProductIdentifier, eBillingTransactionState.PURCHASED, eBillingTransactionVerificationState.SUCCESS, null)
                : new BillingTransaction(_product.ProductIdentifier, eBillingTransactionState.FAILED, eBillingTransactionVerificationState.FAILED, "Payment not completed");
            UnityEngine.Engine.After(StoreTime, () => DidFinishProductPurchaseEvent?.Invoke(transaction));
        }

        public void RestorePurchases()
        {
            var found = purchased.Select(id => new BillingTransaction(id, eBillingTransactionState.RESTORED, eBillingTransactionVerificationState.SUCCESS, null)).ToArray();
            Debug.Log("[store] restore: " + found.Length + " purchase(s) found");
            UnityEngine.Engine.After(StoreTime, () => DidFinishRestoringPurchasesEvent?.Invoke(found, null));
        }
    }

    public class CloudServices
    {
        public delegate void KeyValueStoreInitialiseCompletion(bool _success);
        public delegate void KeyValueStoreValueChangedExternally(eCloudDataStoreValueChangeReason _reason, string[] _changedKeys);

        public static event KeyValueStoreInitialiseCompletion KeyValueStoreDidInitialiseEvent;
        /// <summary>
        /// Never raised here: nothing but this process changes the file store.
        /// </summary>
        public static event KeyValueStoreValueChangedExternally KeyValueStoreDidChangeExternallyEvent;

        static string StorePath => Path.Combine(Application.persistentDataPath, "cloud_store.txt");

        /// <summary>
        /// Always reports success, at once.
        /// </summary>
        public void Initialise()
        {
            Debug.Log("[cloud] key-value store ready");
            KeyValueStoreDidInitialiseEvent?.Invoke(true);
        }

        string Get(string key) => KeyValueFile.Read(StorePath).TryGetValue(key, out var v) ? v : "0";

        void Set(string key, string value)
        {
            var values = KeyValueFile.Read(StorePath);
            values[key] = value;
            KeyValueFile.Write(StorePath, values);
        }

        public long GetLong(string _key) => long.Parse(Get(_key), CultureInfo.InvariantCulture);
        public double GetDouble(string _key) => double.Parse(Get(_key), CultureInfo.InvariantCulture);
        public void SetLong(string _key, long _value) => Set(_key, _value.ToString(CultureInfo.InvariantCulture));
        public void SetDouble(string _key, double _value) => Set(_key, _value.ToString("R", CultureInfo.InvariantCulture));
    }

    public class LocalUser
    {
        public delegate void AuthenticationCompletion(bool _success, string _error);

        public bool IsAuthenticated { get; private set; }

        public void Authenticate(AuthenticationCompletion _onCompletion)
        {
            IsAuthenticated = Environment.GetEnvironmentVariable("GAME_SERVICES") != "offline";
            Debug.Log("[game services] sign-in " + (IsAuthenticated ? "succeeded: local player" : "failed"));
            _onCompletion?.Invoke(IsAuthenticated, IsAuthenticated ? null : "Player is not signed in");
        }
    }

    public class GameServices
    {
        public delegate void ReportScoreCompletion(bool _success, string _error);
        public delegate void ReportProgressCompletion(bool _success, string _error);
        public delegate void GameServiceViewClosed(string _error);

        readonly Dictionary<string, long> scores = new Dictionary<string, long>();
        readonly Dictionary<string, double> achievements = new Dictionary<string, double>();

        public LocalUser LocalUser { get; } = new LocalUser();

        public void ReportScoreWithGlobalID(string _leaderboardGID, long _score, ReportScoreCompletion _onCompletion)
        {
            bool ok = LocalUser.IsAuthenticated;
            if (ok) scores[_leaderboardGID] = _score;
            Debug.Log("[game services] score " + _score + " to " + _leaderboardGID + (ok ? "" : " refused: not signed in"));
            _onCompletion?.Invoke(ok, ok ? null : "Player is not signed in");
        }

        public void ReportProgressWithGlobalID(string _achievementGID, double _percentageCompleted, ReportProgressCompletion _onCompletion)
        {
            bool ok = LocalUser.IsAuthenticated;
            if (ok) achievements[_achievementGID] = _percentageCompleted;
            Debug.Log("[game services] achievement " + _achievementGID + " " + _percentageCompleted + "%" + (ok ? "" : " refused: not signed in"));
            _onCompletion?.Invoke(ok, ok ? null : "Player is not signed in");
        }

        /// <summary>
        /// Prints every score this instance has kept, whatever leaderboard and time scope are asked
        /// for, and closes at once.
        /// </summary>
        public void ShowLeaderboardUIWithGlobalID(string _leaderboardGID, eLeaderboardTimeScope _timeScope, GameServiceViewClosed _onCompletion)
        {
            Debug.Log("[game services] leaderboards (" + _leaderboardGID + ", " + _timeScope + "): " + string.Join(", ", scores.Select(p => p.Key + " " + p.Value)));
            _onCompletion?.Invoke(null);
        }

        /// <summary>
        /// Prints the achievement ids only and closes at once.
        /// </summary>
        public void ShowAchievementsUI(GameServiceViewClosed _onCompletion)
        {
            Debug.Log("[game services] achievements: " + string.Join(", ", achievements.Keys));
            _onCompletion?.Invoke(null);
        }
    }

    public interface IShareView { }

    public class ShareSheet : IShareView
    {
        public string Text { get; set; }
        internal bool screenshot;

        public void AttachScreenShot() => screenshot = true;
    }

    public class Sharing
    {
        public delegate void SharingCompletion(eShareResult _result);

        public void ShowView(IShareView _shareView, SharingCompletion _onCompletion)
        {
            var sheet = (ShareSheet)_shareView;
            Debug.Log("[share sheet] " + sheet.Text + (sheet.screenshot ? " [screenshot]" : ""));
            // Reports CLOSED at once, with no sheet shown.
            _onCompletion?.Invoke(eShareResult.CLOSED);
        }
    }

    public class UI
    {
        public delegate void AlertDialogCompletion(string _buttonPressed);

        /// <summary>
        /// Does nothing here.
        /// </summary>
        public void SetPopoverPointAtLastTouchPosition() { }

        public void ShowAlertDialogWithSingleButton(string _title, string _message, string _button, AlertDialogCompletion _onCompletion)
        {
            Debug.Log("[alert] " + _title + ": " + _message + " [" + _button + "]");
            // Completes at once with the single button as the one pressed, without waiting for a
            // tap.
            _onCompletion?.Invoke(_button);
        }
    }

    public static class NPBinding
    {
        static Billing billing;
        static CloudServices cloud;
        static GameServices services;
        static Sharing sharing;
        static UI ui;

        /// <summary>
        /// A reset drops the game services, so kept scores, achievements and the sign-in go with
        /// them; the other bindings live on.
        /// </summary>
        static NPBinding() => UnityEngine.Engine.resetHooks += () => services = null;

        public static Billing Billing => billing ??= new Billing();
        public static CloudServices CloudServices => cloud ??= new CloudServices();
        public static GameServices GameServices => services ??= new GameServices();
        public static Sharing Sharing => sharing ??= new Sharing();
        public static UI UI => ui ??= new UI();
    }
}
