/*
 * Sells and restores one premium product through the native billing plugin, and unlocks premium
 * through SettingsHandler. Start asks the store for product details, and the products callback
 * swaps in the store's first product and writes its price into priceText. BuyPremium and
 * RestoreProduct show loadingPanel and start a store call. The transaction and restore callbacks
 * are registered in OnEnable and removed in OnDisable; they hide the panel again and report
 * results by native alert. All of these share billingProduct, so the purchase, the ownership check
 * and the restore match refer to whichever product it holds at that moment.
 */
using UnityEngine;
using TMPro;
using VoxelBusters.NativePlugins;
using VoxelBusters.Utility;

public class IAPHandler : MonoBehaviour {


	/// <summary>
	/// Starts as the first product in the plugin settings and is replaced by the first product the
	/// store returns.
	/// </summary>
	BillingProduct billingProduct;
	public TextMeshProUGUI priceText;
	public GameObject loadingPanel;


	void Start()
	{
		Initialize();
	}

	void Update()
	{

	}

    void Initialize()
    {
		// Each BillingProduct contains product price, identifier and description information.
		billingProduct = NPSettings.Billing.Products[0];

		// Further use the NPBinding.Billing for accessing rest of the Billing plugin APIs.
		// Query products availablity from store. 'Billing.DidFinishRequestForBillingProductsEvent' event raised after query completion.
		NPBinding.Billing.RequestForBillingProducts(NPSettings.Billing.Products);
    }



    #region Event handlers

    private void OnEnable()
    {
        // Register for events.
        Billing.DidFinishRequestForBillingProductsEvent += OnDidFinishProductsRequest;
        Billing.DidFinishProductPurchaseEvent += OnDidFinishTransaction;
        Billing.DidFinishRestoringPurchasesEvent += OnDidFinishRestoringPurchases;
    }

    private void OnDisable()
    {
        // Un-Register events.
        Billing.DidFinishRequestForBillingProductsEvent -= OnDidFinishProductsRequest;
        Billing.DidFinishProductPurchaseEvent -= OnDidFinishTransaction;
        Billing.DidFinishRestoringPurchasesEvent -= OnDidFinishRestoringPurchases;
    }

    private void OnDidFinishProductsRequest(BillingProduct[] _regProductsList, string _error)
    {
        // On a store error the price text keeps its previous content and billingProduct stays the
        // settings entry.
        if (_error != null)
        {
            return;
        }

		if(_regProductsList.Length > 0)
		{
            billingProduct = _regProductsList[0];
            // For example, a Price of 0.99 with CurrencyCode USD shows as "0.99 USD".
            priceText.text = billingProduct.Price + " " + billingProduct.CurrencyCode;
		}
    }
    #endregion


	public void BuyPremium()
	{
		loadingPanel.SetActive(true);
		// If the product already counts as purchased, a restore is requested instead of a second
		// purchase, so the result arrives through the restore handler rather than the transaction
		// handler.
		if(!NPBinding.Billing.IsProductPurchased(billingProduct))
   		    NPBinding.Billing.BuyProduct(billingProduct);
		else
			NPBinding.Billing.RestorePurchases();   
	}

	public void RestoreProduct()
	{
		loadingPanel.SetActive(true);
	   	// You will receive transaction information update through 'Billing.DidFinishRestoringPurchasesEvent' event.
	   	NPBinding.Billing.RestorePurchases();
	}


    #region Event handlers

   // Called when transaction completes.
    private void OnDidFinishTransaction(BillingTransaction _transaction)
    {
        // Get transaction information, if purchase is successful.
        if (_transaction != null)
        {
            // Content is unlocked only when verification succeeded and the state is PURCHASED; any
            // other state under a successful verification shows nothing.
            if (_transaction.VerificationState == eBillingTransactionVerificationState.SUCCESS)
            {
                // Verification is success, based on this set you state ie., Provide content to the user.
				if(_transaction.TransactionState == eBillingTransactionState.PURCHASED)
				{
					SettingsHandler.instance.SetBoughtPremium();
				}
				else if(_transaction.TransactionState == eBillingTransactionState.FAILED)
				{
					NPBinding.UI.ShowAlertDialogWithSingleButton("Purchase Failed", "Try again later!", "Okay", null);
				}
            }
            else if (_transaction.VerificationState == eBillingTransactionVerificationState.FAILED)
            {
				NPBinding.UI.ShowAlertDialogWithSingleButton("Purchase Failed", "Try again later!", "Okay", null);
				// After a failed verification the product list is requested again, which goes back
				// through OnDidFinishProductsRequest and refreshes billingProduct and the price
				// text.
				NPBinding.Billing.RequestForBillingProducts(NPSettings.Billing.Products);
            }
        }
		// Reached on every path of this callback, including a null transaction, so the panel
		// opened by BuyPremium is closed whatever the outcome.
		loadingPanel.SetActive(false);
    }

    private void OnDidFinishRestoringPurchases(BillingTransaction[] _transactions, string _error)
    {
        Debug.Log(string.Format("Received restore purchases response. Error = {0}.", _error.GetPrintableString()));

        // Get transaction information, if restore purchase request is successful.
        if (_transactions != null)
        {
            Debug.Log(string.Format("Count of transaction information received = {0}.", _transactions.Length));

            bool premiumRestored = false;

            foreach (BillingTransaction _transaction in _transactions)
            {
                Debug.Log("Product Identifier = " + _transaction.ProductIdentifier);
                Debug.Log("Transaction State = " + _transaction.TransactionState);

                // Get transaction verification status..
                Debug.Log("Verification State = " + _transaction.VerificationState);

                Debug.Log("Transaction Date[UTC] = " + _transaction.TransactionDateUTC);

                Debug.Log("Transaction Date[Local] = " + _transaction.TransactionDateLocal);

                Debug.Log("Transaction Identifier = " + _transaction.TransactionIdentifier);

                Debug.Log("Transaction Receipt = " + _transaction.TransactionReceipt);

                Debug.Log("Error = " + _transaction.Error.GetPrintableString());

                // A transaction counts only if it is verified, is RESTORED or PURCHASED, and its
                // identifier equals billingProduct's; one match among many is enough.
                if (_transaction.VerificationState == eBillingTransactionVerificationState.SUCCESS
                    && (_transaction.TransactionState == eBillingTransactionState.RESTORED
                        || _transaction.TransactionState == eBillingTransactionState.PURCHASED)
                    && billingProduct != null
                    && string.Equals(_transaction.ProductIdentifier, billingProduct.ProductIdentifier))
                {
                    premiumRestored = true;
                }
            }

			// A non-null but empty array reaches here with premiumRestored false and shows
			// "Purchase was not found"; only a null array gives "Restore Failed".
			if(premiumRestored)
			{
				SettingsHandler.instance.SetBoughtPremium();
				NPBinding.UI.ShowAlertDialogWithSingleButton("Success!", "Purchase restored", "Okay", null);
			}else{
				NPBinding.UI.ShowAlertDialogWithSingleButton("Failed!", "Purchase was not found", "Okay", null);
			}

        }
        else
        {
			NPBinding.UI.ShowAlertDialogWithSingleButton("Restore Failed", "Try Again Later", "Okay", null);
        }
		loadingPanel.SetActive(false);
    }
    #endregion

}
