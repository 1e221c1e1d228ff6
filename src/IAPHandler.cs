/*
 * Sells five consumable in-game cash packs through Unity IAP and credits them to a saved cash
 * balance. Start registers the product IDs and begins asynchronous store setup. The store later
 * returns a controller through OnInitialized. The public button methods route through
 * BuyProductID, which can only start a purchase once that controller exists. The store then calls
 * ProcessPurchase, which matches the product ID and adds the amount to the "amountOfCash"
 * PlayerPrefs integer.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class IAPHandler : MonoBehaviour, IStoreListener {

    private static string CASH_10_000 = "10.000_cash";
    private static string CASH_22_000 = "22.000_cash";
    private static string CASH_57_500 = "57.500_cash";
    private static string CASH_125_000 = "125.000_cash";
    private static string CASH_300_000 = "300.000_cash";

    private IStoreController controller;
    private IExtensionProvider extensions;

    /// <summary>
    /// Initialization is asynchronous, so returning from here does not mean the store is ready;
    /// readiness is signalled only by OnInitialized setting both fields.
    /// </summary>
    void Start () {
        if (IsInitialized()) {
            return;
        }
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        builder.AddProduct(CASH_10_000, ProductType.Consumable);
        builder.AddProduct(CASH_22_000, ProductType.Consumable);
        builder.AddProduct(CASH_57_500, ProductType.Consumable);
        builder.AddProduct(CASH_125_000, ProductType.Consumable);
        builder.AddProduct(CASH_300_000, ProductType.Consumable);
        UnityPurchasing.Initialize(this, builder);
    }

    /// <summary>
    /// Both references are assigned only in OnInitialized, so this stays false until the store has
    /// called back successfully.
    /// </summary>
    private bool IsInitialized() {
        return controller != null && extensions != null;
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions) {
        this.controller = controller;
        this.extensions = extensions;
    }

    /// <summary>
    /// On failure the fields stay null, so every later BuyProductID call takes the "Not
    /// initialized" branch.
    /// </summary>
    public void OnInitializeFailed(InitializationFailureReason error) {
    }

    public void OnPurchaseFailed(Product i, PurchaseFailureReason p) {
    }

    private void BuyProductID(string productId) {
        if (IsInitialized()) {
            // WithID yields null for an ID that was not registered in Start, which the next check
            // guards against.
            Product product = controller.products.WithID(productId);

            if (product != null && product.availableToPurchase) {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                // The purchase outcome arrives later through ProcessPurchase or OnPurchaseFailed,
                // not from this call.
                controller.InitiatePurchase(product);
            }
            else {
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        }
        else {
            Debug.Log("BuyProductID FAIL. Not initialized.");
        }
    }

    /// <summary>
    /// IDs are compared ordinally against the registered constants. GetInt returns 0 when the key
    /// is absent, so the first purchase simply stores the pack amount; a saved balance of 5000 plus
    /// a 22.000 pack becomes 27000.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args) {
        if (string.Equals(args.purchasedProduct.definition.id, CASH_10_000, System.StringComparison.Ordinal)) {
            Debug.Log("You purchased 10.000 cash");
            PlayerPrefs.SetInt("amountOfCash", PlayerPrefs.GetInt("amountOfCash") + 10000);
        } else if (string.Equals(args.purchasedProduct.definition.id, CASH_22_000, System.StringComparison.Ordinal)) {
            Debug.Log("You purchased 22.000 cash");
            PlayerPrefs.SetInt("amountOfCash", PlayerPrefs.GetInt("amountOfCash") + 22000);
        } else if (string.Equals(args.purchasedProduct.definition.id, CASH_57_500, System.StringComparison.Ordinal)) {
            Debug.Log("You purchased 57.500 cash");
            PlayerPrefs.SetInt("amountOfCash", PlayerPrefs.GetInt("amountOfCash") + 57500);
        } else if (string.Equals(args.purchasedProduct.definition.id, CASH_125_000, System.StringComparison.Ordinal)) {
            Debug.Log("You purchased 125.000 cash");
            PlayerPrefs.SetInt("amountOfCash", PlayerPrefs.GetInt("amountOfCash") + 125000);
        } else if (string.Equals(args.purchasedProduct.definition.id, CASH_300_000, System.StringComparison.Ordinal)) {
            Debug.Log("You purchased 300.000 cash");
            PlayerPrefs.SetInt("amountOfCash", PlayerPrefs.GetInt("amountOfCash") + 300000);
        } else {
            Debug.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
        }
        // Complete is returned for every branch, including unrecognized IDs, so the store treats
        // each delivered purchase as finished.
        return PurchaseProcessingResult.Complete;
    }

    //Public button functions
    public void PurchaseCASH_10_000() {
        BuyProductID(CASH_10_000);
    }
    public void PurchaseCASH_22_000() {
        BuyProductID(CASH_22_000);
    }
    public void PurchaseCASH_57_500() {
        BuyProductID(CASH_57_500);
    }
    public void PurchaseCASH_125_000() {
        BuyProductID(CASH_125_000);
    }
    public void PurchaseCASH_300_000() {
        BuyProductID(CASH_300_000);
    }
}
