/*
 * Wraps Google Play in-app billing as a singleton store. Initialise registers products and queries
 * the inventory, and the billing manager's static events come back into handler methods that fill
 * in product details and report purchases through TransactionFinished. m_isBusy is set when a
 * query or purchase is sent and cleared by the matching success or failure handler, so
 * PurchaseProduct refuses a second request until then. PurchaseProduct records the timestamp,
 * purchase ID and pause flag that the handlers copy into each Transaction.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

using System.Linq;
using P31;

namespace Elvevik.iAP
{
	public class Store : MonoSingleton<Store> {
        
        #region Types
        /// <summary>
        /// Holds the result of one purchase as passed to TransactionFinished, and Paused tells
        /// whether the app was paused while the purchase was pending.
        /// </summary>
        public class Transaction
        {
			public TimeSpan Duration;
            public TransactionResult Result;
			public Product PurchasedProduct;
			public int Quantity;
			public string Receipt;
			public string PurchaseID;
			public bool Paused;
        }
        
        public enum TransactionResult
        {
            Successful,
            Failed,
            Cancelled
        }


        [Serializable]
        public class Product
        {
            [SerializeField]
            public string ProductIdentifier;
            
            [HideInInspector]
            public string Title;
            [HideInInspector]
            public string Description;
            [HideInInspector]
            public float Price;
            [HideInInspector]
            public string CurrencySymbol;
            [HideInInspector]
            public string CurrencyCode;
            [HideInInspector]
            public string FormattedPrice;
        }

		#endregion

		#region Private Properties
		
		bool m_isInitialised = false;
		bool m_isBusy = false;
        List<Product> m_products = null;
		string m_lastError = null;
        
		/// <summary>
		/// State of the purchase in flight, set by PurchaseProduct and read by the purchase
		/// handlers to fill Duration, PurchaseID and Paused.
		/// </summary>
		DateTime m_purchaseTimestamp;
		string m_purchaseID;
		bool m_paused = false;
		#endregion
		
		#region Public Properties

		public Action InitSuccessful;
		public Action InitFailed;
        public Action<Transaction> TransactionFinished;
		public Action RestoreFinished;
        public Action RestoreFailed;
        bool isInitCalled = false;
        #endregion
        
        #region Public Interface
        
        public bool IsBusy
        {
            get { return m_isBusy; }
        }
        
        public bool IsInitalised
        {
            get { return m_isInitialised; }
        }
        
        public bool CanMakePayments
        {
			get { return true; }
		}
        
        public bool Ready
        {
            // CanMakePayments always returns true, so Ready depends only on being initialised and
            // not busy.
            get { return m_isInitialised && CanMakePayments && !m_isBusy; }
        }
        
        public string LastError
        {
            get { return m_lastError; }
        }
        
        public List<Product> Products
        {
            get { return m_products; }
        }
        
        void Awake()
        {
        }
		
        // Use this for initialization
        void Start ()
        {
            string key = "YOUR_GOOGLE_PLAY_LICENSE_KEY";
            // Starts billing setup. The billing supported and not supported handlers below do
            // nothing, so the store becomes initialised only through the inventory query that
            // Initialise sends.
            GoogleIAB.init(key);
                      
        }
        
        #region Events
		/// <summary>
		/// GoogleIABManager events are static, so the handlers are added here and removed in
		/// OnDisable to keep a disabled Store from getting replies. OnEnable runs before Start, so
		/// the handlers are in place before billing starts.
		/// </summary>
		private void OnEnable()
        {

            // Listen to all events for illustration purposes
            GoogleIABManager.billingSupportedEvent += billingSupportedEvent;
            GoogleIABManager.billingNotSupportedEvent += billingNotSupportedEvent;
            GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
            GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
            GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += purchaseCompleteAwaitingVerificationEvent;
            GoogleIABManager.purchaseSucceededEvent += purchaseSucceededEvent;
            GoogleIABManager.purchaseFailedEvent += purchaseFailedEvent;
            GoogleIABManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
            GoogleIABManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;
        }
        
        private void OnDisable()
        {
            // Remove all event handlers
            GoogleIABManager.billingSupportedEvent -= billingSupportedEvent;
            GoogleIABManager.billingNotSupportedEvent -= billingNotSupportedEvent;
            GoogleIABManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
            GoogleIABManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
            GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= purchaseCompleteAwaitingVerificationEvent;
            GoogleIABManager.purchaseSucceededEvent -= purchaseSucceededEvent;
            GoogleIABManager.purchaseFailedEvent -= purchaseFailedEvent;
            GoogleIABManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
            GoogleIABManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;
        }

 

        void billingSupportedEvent()
        {
        }


        void billingNotSupportedEvent( string error )
        {
        }


        /// <summary>
        /// Replies to the query sent by Initialise. Purchases the store still holds are replayed
        /// through purchaseSucceededEvent, so each one raises TransactionFinished again.
        /// </summary>
        void queryInventorySucceededEvent( List<GooglePurchase> purchases, List<GoogleSkuInfo> skus )
        {
            // Check for previous purchases that to not have verified or were wrong.
            foreach (GooglePurchase p in purchases)
            {
                purchaseSucceededEvent(p);
            }

            // Working copy of the registered products. Matched products are removed, so what
            // remains are the products the store did not return, and m_products can be edited
            // while this copy is iterated.
            List<Product> registeredProducts = new List<Product>();
            registeredProducts.AddRange(m_products);
            foreach (var sku in skus)
            {
                // SKUs are matched to products ignoring case, because Initialise sent lowercased
                // identifiers.
                Product productObj = registeredProducts.FirstOrDefault(
                    p => { return p.ProductIdentifier.ToLower() == sku.productId.ToLower(); });

                if (productObj != null)
                {
                    productObj.Title = sku.title;
                    productObj.Description = sku.description;
                    float productPrice = 0f;
                    // TryParse leaves productPrice at 0 when sku.price is not a plain number, such
                    // as text carrying a currency sign, and the raw text is kept in
                    // FormattedPrice.
                    float.TryParse(sku.price, out productPrice);
                    productObj.Price = productPrice;
                    // Both currency fields receive the currency code.
                    productObj.CurrencySymbol = sku.priceCurrencyCode;
                    productObj.CurrencyCode = sku.priceCurrencyCode;
                    productObj.FormattedPrice = sku.price;
                    
                    registeredProducts.Remove(productObj);
                }
            }
            
            // Protect against product registered locally that did not get back from Apple
            if (registeredProducts.Count > 0)
            {
                // Unreturned products are dropped, but initialisation still succeeds. For example,
                // if A, B and C are registered and only A and C come back, LastError ends in " B"
                // and Products becomes [A, C].
                m_lastError = "Did not receive product definitions from apple store for:";
                foreach(Product product in registeredProducts)
                {
                    m_lastError = m_lastError + " " + product.ProductIdentifier;
                    m_products.Remove(product);
                }
            }
            
            m_isBusy = false;
            m_isInitialised = true;
			if (InitSuccessful != null) InitSuccessful();

        }


        void queryInventoryFailedEvent( string error )
        {
            // A failed query clears busy and marks the store as not initialised, so Ready stays
            // false.
            m_isBusy = false;
            m_lastError = error;
            m_isInitialised = false;
			if (InitFailed != null) InitFailed();
        }


        void purchaseCompleteAwaitingVerificationEvent( string purchaseData, string signature )
        {
        }


        void purchaseSucceededEvent( GooglePurchase purchase )
        {
            // Clears busy first, then looks up the registered product by identifier, ignoring
            // case. No TransactionFinished is raised for a product that is not in m_products.
            m_isBusy = false;
            
            Product purchasedProduct = m_products.FirstOrDefault(
                    p => { return p.ProductIdentifier.ToLower() == purchase.productId.ToLower(); });
            
            bool isValid = IAPVerification.IAPVerificationManager.IsReceiptAuthentic(purchase.packageName, purchase.productId, purchase.purchaseToken);
            UnityEngine.Debug.Log ("purchaseSucceededEvent-" + isValid);
           // A false verdict reports a Failed transaction that carries the receipt but no product
           // or PurchaseID.
           if (!isValid) {
                UnityEngine.Debug.Log ("fraudulent receipt");
                if (purchasedProduct != null && TransactionFinished != null)
                    TransactionFinished(new Transaction{
                    Duration = DateTime.UtcNow - m_purchaseTimestamp,
                    Result = TransactionResult.Failed,
                    Paused = m_paused,
                    Quantity = 1,
                    Receipt = purchase.purchaseToken,
                });
            } else {
                         
                // Result is not set here, so it defaults to Successful, the first
                // TransactionResult member.
                if (purchasedProduct != null && TransactionFinished != null)
                    TransactionFinished(new Transaction{
                    Duration = DateTime.UtcNow - m_purchaseTimestamp,
                    PurchaseID = m_purchaseID,
                    PurchasedProduct = purchasedProduct,
                    Paused = m_paused,
                    Quantity = 1,
                    Receipt = purchase.purchaseToken,
                    });
            }            
        }


        void purchaseFailedEvent( string error )
        {
            m_lastError = error;
            m_isBusy = false;
            
            // Unlike a success, a failure is reported whether or not a product matches, and
            // LastError holds the store's error text.
            if (TransactionFinished != null)
                TransactionFinished(new Transaction{
                Duration = DateTime.UtcNow - m_purchaseTimestamp,
                PurchaseID = m_purchaseID,
                Result = TransactionResult.Failed,
                Paused = m_paused,
            });
        }


        void consumePurchaseSucceededEvent( GooglePurchase purchase )
        {
        }


        void consumePurchaseFailedEvent( string error )
        {
        }
        
        #endregion

        /// <summary>
        /// Products must be non-null with non-null identifiers, since each one is lowercased for
        /// the query. Busy stays set until the inventory success or failure handler runs.
        /// </summary>
        public void Initialise(List<Product> products)
        {
            m_products = products;
            string[] skus = new string[products.Count];
            for(int i=0;i<m_products.Count;i++)
            {
                skus[i] = m_products[i].ProductIdentifier.ToLower();
            }
            GoogleIAB.queryInventory(skus);
            
            m_isBusy = true;
        }
		/// <summary>
		/// Only records a pause. PurchaseProduct resets the flag when a purchase starts, so Paused
		/// reflects pauses since then.
		/// </summary>
		void OnApplicationPause(bool paused)
		{
			// Account for pause in purchase
			if (paused)
				m_paused = true;
	    }
        /// <summary>
        /// Returns a new GUID string when the purchase request is sent and null otherwise. The
        /// reason for a null return is left in LastError, except when offline, where only a
        /// debug-build error is logged.
        /// </summary>
        public string PurchaseProduct(Product product, int quantity)
	    {
			Debug.Log("PurchaseProduct");
            m_purchaseTimestamp = DateTime.UtcNow;
            m_purchaseID = null;
        
			if (Application.internetReachability != NetworkReachability.NotReachable)
	        {
	            if (!m_isBusy)
	            {
					
	                quantity = Mathf.Max(quantity, 1);
	                // The Product class defines no Equals, so Contains matches by reference unless
	                // a subtype overrides it; pass an instance taken from Products.
	                if (m_products.Contains(product))
	                {
	                    m_isBusy = true;
						m_paused = false;
	                    GoogleIAB.purchaseProduct(product.ProductIdentifier.ToLower());
	                    m_purchaseID = System.Guid.NewGuid().ToString();
	                }
	                else
	                {
	                    m_lastError = "Product " + product.ProductIdentifier + " has not been registered with the store system.";
	                }
	            }
	            else
	            {
	                m_lastError = "Transaction already processing.";
	            }
	            return m_purchaseID;
	        }

	        if(Debug.isDebugBuild)
	            Debug.LogError( "SHOULD NOT COME HERE CHK RALLETEC TOOLS" );
			return m_purchaseID;
	    }

        public void RestoreCompletedTransactions()
		{
        }
        
        public void FinishPendingTransactions()
		{
        }
        
        #endregion
        
        #region Generic Store Methods
        
        public Product ConvertToBaseProduct<P>(P p) where P : Product
        {
            return p;
        }
        
        public List<Product> ConvertToBaseProducts<P>(List<P> products) where P : Product
        {
            return products.ConvertAll(ConvertToBaseProduct);
        }
        
        public P ConvertToDerivedProduct<P>(Product p) where P : Product
        {
        	// The as cast gives null for any product that is not a P, so the converted list can
        	// hold nulls.
        	return p as P;
        }
        
        public List<P> ConvertToDerivedProducts<P>(List<Product> products) where P : Product
        {
            return products.ConvertAll(ConvertToDerivedProduct<P>);
        }
        
        // comparer method for sorting a list using List<Product>.Sort();
        public static int ProductPriceSort<P>(P p1, P p2) where P : Product
        {
            // Orders by ascending Price. For example, 0.99 against 1.99 gives -1, and equal prices
            // give 0.
            if (p1.Price < p2.Price)
                return -1;
            else if (p1.Price > p2.Price)
                return 1;
            else
                return 0;
        }
        
        #endregion
    }
}
