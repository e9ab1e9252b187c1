/*
 * Handles store purchase callbacks for the single full-application product and, after a successful
 * purchase, switches the UI to the purchase-completed panel. OnPurchaseComplete records the
 * purchase through LevelManager and sets a flag, and Update polls that flag each frame.
 * OnInitialized keeps the store controller and extension provider it receives. Enabling the
 * component hides the left panel's key-hint text.
 */
using UnityEngine;
using UnityEngine.Purchasing;


namespace Assets.Code
{
    public class BuyFullVersion : MonoBehaviour
    {
        public static string m_fullApp_id = "com.weldania.pianopatrol.fullapplication";
        private bool m_purchase_was_completed_successfully;

        private void OnEnable()
        {
            LeftPanel.show_press_C_and_E_text(false);
        }
        // Update is called once per frame
        void Update()
        {
            if (!m_purchase_was_completed_successfully)
            {
                return;
            }
            

            // The method is found by its name string, so it must match activate_success_pannel
            // exactly. The flag is not cleared here, so each later frame schedules the switch
            // again.
            Invoke("activate_success_pannel", .5f);
        }
        private void activate_success_pannel()
        {
            LevelManager.switch_to_Panels("PurchaseCompleted");
        }
        IStoreController storeController; // The Unity Purchasing system.
        IExtensionProvider extensionProvider; // The store-specific Purchasing subsystems.
        public void buy_button_click()
        {

        }


        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            // Overall Purchasing system, configured with products for this application.
            storeController = controller;
            // Store specific subsystem, for accessing device-specific store features.
            extensionProvider = extensions;
            Debug.Log("OnInitialized() was called (UnityPurchasing initialized)");
        }
        public void OnPurchaseComplete(Product product)
        {
            // A product with any other id is logged as an important error and ignored, which
            // leaves the success flag unset.
            if (product.definition.id != m_fullApp_id)
            {
                JLogger.Instance.JDebug_Error($"Unsupported pdoduct. OnPurchaseComplete() id={product.definition.id} I need to add some code to support it", null, JLogger.WarningLevel.L3_Important);
                return;
            }

            Debug.Log("OnPurchaseComplete() id=" + product.definition.id);

            LevelManager.mark_game_has_been_purchased(product);
            
            m_purchase_was_completed_successfully = true;
        }
        public void OnPurchaseFailed(Product product, PurchaseFailureReason failure_reason)
        {
            Debug.Log(string.Format("OnPurchaseFailed() failed ! product={0} reason={1}", product.definition.id, failure_reason));
        }
    }


}
