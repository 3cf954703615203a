/*
 * AppCallback holds the instance methods that AppWrapper.mciCreateDelegates and createDlg2 wrap as
 * delegates and register with the shared QuaveTo.AppPlugin in m_drv, so the plugin calls into this
 * code. Several of these methods only zero their out parameters and return the fixed code
 * -1073478650. AppWrapper's static mci methods go the other way: they turn native pointers into
 * managed strings or arrays, call m_drv, and write the results back into unmanaged memory from
 * Marshal.StringToHGlobalAuto or Module1.@OpcAlloc. mciInit must run first, because m_drv starts
 * as null and every other call uses it.
 */
using System.Runtime.InteropServices;
using QuaveTo;
using System;

public partial class AppCallback
{
    /// <summary>
    /// AppItemHandle is ignored and nothing is removed; the result is always the fixed code
    /// -1073478650.
    /// </summary>
    public int mDeleteItem(int AppItemHandle)
    {
        int result;
        result = -1073478650;
        return result;
    }
    public unsafe void mSetServerState(int newState)
    {
        var pCache = Module1.GetCache();
        // newState goes to Module1.@aic together with the cache from Module1.GetCache, with no
        // range check here.
        Module1.@aic(pCache, newState);
    }
    public unsafe void mShutDownRequest(string reason)
    {
        // The managed string is copied into newly allocated unmanaged memory, because
        // ShutdownServer takes a native char pointer.
        char* temp = (char*)(void*)(System.IntPtr)Marshal.StringToHGlobalAuto(reason);
        Module1.ShutdownServer(temp, true);
    }
    public int mGetRefreshNeed(int mode, int maxAge, out int numHnd, out IntPtr AppItemHandles)
    {
        int result;
        // Out parameters must be assigned before returning, so the caller gets zero handles and a
        // null pointer along with the fixed code.
        numHnd = 0; AppItemHandles = IntPtr.Zero;
        int m_retVal;
        m_retVal = -1073478650;
        result = m_retVal;
        return result;
    }
    public int mGetServerInfo(out int state, out int InstanceCount, out IntPtr groupCounts)
    {
        int result;
        // State, count and pointer are zeroed so the out contract holds; nothing is queried.
        state = 0; InstanceCount = 0; groupCounts = IntPtr.Zero;
        int m_retVal;
        m_retVal = -1073478650;
        result = m_retVal;
        return result;
    }
    public int mGetServerInstanceInfo(int clientHandle, out int count, out IntPtr info)
    {
        int result;
        count = 0; info = IntPtr.Zero;
        result = -1073478650;
        return result;
    }
}

public partial class AppWrapper
{
    public unsafe static bool ServerItemsAreCreated = false;
    public static bool DelegatesAreCreated = false;
    /// <summary>
    /// Shared plugin instance used by delegate registration and by every mci method; null until
    /// mciInit.
    /// </summary>
    public static QuaveTo.AppPlugin m_drv = null;
    public unsafe static QuaveTo.AddItem dlgCreateOneItem;

    public static bool hasWriteItems2 = true;
    public static bool hasValidateItems2 = true;

    public static void mciInit()
    {
        // Lazy creation: repeated calls keep the first instance.
        if (m_drv == null)
        {
            m_drv = new QuaveTo.AppPlugin();
        }

    }
    public unsafe static void mciCreateDelegates()
    {
        AppCallback appCallbacks = null;
        QuaveTo.AddItem m_AddItem = null;
        QuaveTo.DeleteItem m_DeleteItem = null;
        QuaveTo.ShutDownRequest m_ShutDownRequest = null;
        QuaveTo.SetItemValue m_SetItemValue = null;
        QuaveTo.GetRefreshNeed m_GetRefreshNeed = null;
        QuaveTo.SetServerState m_SetServerState = null;
        QuaveTo.GetServerInfo m_GetServerInfo = null;
        QuaveTo.GetItemInfo M_GetItemInfo = null;

        // Registration runs at most once: the static flag is set first, so later calls do nothing.
        // m_drv must already exist.
        if (!DelegatesAreCreated)
        {
            DelegatesAreCreated = true;
            appCallbacks = new AppCallback();
            m_AddItem = appCallbacks.mAddItem;
            m_DeleteItem = appCallbacks.mDeleteItem;
            m_ShutDownRequest = appCallbacks.mShutDownRequest;
            m_SetItemValue = appCallbacks.mSetItemValue;
            m_GetRefreshNeed = appCallbacks.mGetRefreshNeed;
            m_SetServerState = appCallbacks.mSetServerState;
            m_GetServerInfo = appCallbacks.mGetServerInfo;
            M_GetItemInfo = appCallbacks.mGetItemInfo;
            m_drv.DefineCallbacks(m_AddItem, m_DeleteItem, m_ShutDownRequest, m_SetItemValue, m_GetRefreshNeed, m_SetServerState, m_GetServerInfo, M_GetItemInfo);
        }
    }
    /// <summary>
    /// Registers only mGetServerInstanceInfo through DefineCallbacks2, using the caller's
    /// AppCallback instance. It has no DelegatesAreCreated guard, so each call registers again.
    /// </summary>
    public unsafe static void createDlg2(AppCallback appCallbacks)
    {
        QuaveTo.GetServerInstanceInfo m_GetServerInstanceInfo = null;
        m_GetServerInstanceInfo = appCallbacks.mGetServerInstanceInfo;
        m_drv.DefineCallbacks2(m_GetServerInstanceInfo);
    }

    public unsafe static int mciLogEvent(int type, char* txt)
    {
        int result;
        int m_retVal;
        m_retVal = hlpLogEvent(type, txt);
        result = m_retVal;
        return result;
    }
    public static void mciShutdownSignal()
    {
        m_drv.ShutdownSignal();
    }
    public unsafe static int mciRefreshItems(int numItems, int* appHandles)
    {
        int result;
        // RefreshItems takes a managed int[], so numItems entries are copied out of the native
        // array. For example, numItems 3 reads appHandles[0] to appHandles[2]. A negative count
        // makes the array allocation throw OverflowException.
        var handles = new int[numItems];
        for (int i = 0, loopTo = numItems; i < loopTo; i++)
            handles[i] = appHandles[i];
        int m_retVal;
        m_retVal = m_drv.RefreshItems(handles);

        result = m_retVal;
        return result;
    }
    public unsafe static int mciWriteItems(int clientAppHnd, int numItems, uint* appHandles, tagOPCITEMVQT* values, int** errors)
    {
        int result;
        int m_retVal;
        // clientAppHnd is not forwarded; hlpWriteItems receives the count and the raw pointers
        // unchanged.
        m_retVal = hlpWriteItems(numItems, appHandles, values, errors);
        result = m_retVal;
        return result;
    }
    public unsafe static int mciGetPropertyValue(uint ItemHandle, uint PropID, tagVARIANT* Value)
    {
        int result;
        object m_pVar = null;
        int stat;
        // Both uint arguments are cast to int, so values above int.MaxValue arrive as negative
        // numbers.
        stat = m_drv.GetPropertyValue((int)ItemHandle, (int)PropID, ref m_pVar);
        if (stat >= 0)
        {
            if (m_pVar == null)
            {
                // Assigning null only changes the local pointer parameter; the caller's VARIANT
                // memory is left as it was.
                Value = null;
            }
            else
            {
                var intPtrVar = new System.IntPtr(Value);
                // Writes the converted object straight into the caller's VARIANT at Value.
                Marshal.GetNativeVariantForObject(m_pVar, intPtrVar);
                switch (PropID)
                {
                    case 1:
                        {
                            result = 0;
                            return result;
                        }

                    // After conversion, the first 16 bits of the VARIANT are overwritten with 64,
                    // and success (0) is returned instead of stat.
                    case 4:
                        {
                            *(short*)Value = 64;
                            result = 0;
                            return result;
                        }

                    default:
                        {
                            break;
                        }
                }
            }
        }
        // Reached on failure, on a null value, and for every PropID other than 1 and 4, so the
        // plugin's status passes through.
        result = stat;
        return result;
    }
    public unsafe static char* mciLookupItemID(int clientAppHnd, char* FullItemId, int propertyID)
    {
        char* result;
        string tempString;
        tempString = m_drv.LookupItemID(clientAppHnd, new string(FullItemId), propertyID);
        // The returned pointer refers to unmanaged memory allocated here from the plugin's string.
        char* temp = (char*)(void*)(System.IntPtr)Marshal.StringToHGlobalAuto(tempString);
        result = temp;
        return result;
    }
    public unsafe static int mciBrowseGetFullItemID(char* szItemDataID, COpcString* currentBranch, char** szItemID)
    {
        int result;
        int m_retVal;
        string tempString = null;
        // When Module1.@bhm is true, the branch string is built from a null char pointer, which
        // yields an empty string. Otherwise the text comes from Module1.@bho.
        if (Module1.@bhm(currentBranch))
        {
            m_retVal = m_drv.BrowseGetFullItemID(new string(szItemDataID), new string((char*)null), ref tempString);
        }
        else
        {
            m_retVal = m_drv.BrowseGetFullItemID(new string(szItemDataID), new string(Module1.@bho(currentBranch)), ref tempString);
        }
        IntPtr tempPtr;
        // If the plugin left tempString null, StringToHGlobalAuto returns IntPtr.Zero, and
        // *szItemID becomes null.
        tempPtr = Marshal.StringToHGlobalAuto(tempString);
        *szItemID = (char*)tempPtr;
        result = m_retVal;
        return result;
    }
    public unsafe static int mciBrowse(char* cPath, uint dwMaxElements, int dwFilter, char* cNameFilter, char* VendorFilter, char** ContPoint, uint* pdwCount, tagOPCBROWSEELEMENT** ppBrowseElements)
    {
        int result;
        int m_pcCount = 0;
        int i;
        int m_Status;

        string contPoint;

        // The incoming continuation point is read before Browse, which may replace it through the
        // ref argument.
        contPoint = new string(*ContPoint);
        System.IntPtr tempItemIDptr;
        System.IntPtr tempNameptr;
        System.IntPtr tempcontPoint;
        QuaveTo.BrowseNodeInfo tempItem = null;
        QuaveTo.BrowseNodeInfo[] tempItemIDs = null;
        m_Status = m_drv.Browse(new string(cPath), (int)dwMaxElements, dwFilter, new string(cNameFilter), new string(VendorFilter), ref contPoint, ref m_pcCount, ref tempItemIDs);
        *pdwCount = (uint)m_pcCount;
        if (m_Status < 0)
        {
            result = m_Status;
            return result;
        }

        // The continuation point and the element array are written back only when the status is
        // not negative.
        tempcontPoint = Marshal.StringToHGlobalAuto(contPoint);
        *ContPoint = (char*)tempcontPoint;
        // Allocates m_pcCount elements and zeroes them, so any field not set in the loop reads as
        // zero. A negative count fails the checked uint cast with OverflowException.
        var ptrBrowseElements = (tagOPCBROWSEELEMENT*)Module1.@OpcAlloc(checked((uint)(unchecked(m_pcCount * sizeof(global::tagOPCBROWSEELEMENT)))));
        Module1.memset(ptrBrowseElements, 0, checked((uint)(unchecked(m_pcCount * sizeof(global::tagOPCBROWSEELEMENT)))));
        *ppBrowseElements = ptrBrowseElements;
        // Each element gets its Flags and two separately allocated unmanaged strings. tempItemIDs
        // must hold at least m_pcCount entries.
        for (i = 0; i < m_pcCount; i++)
        {
            tempItem = tempItemIDs[i];
            ptrBrowseElements[i].dwFlagValue = tempItem.Flags;
            tempNameptr = Marshal.StringToHGlobalAuto(tempItem.Name);
            ptrBrowseElements[i].szName = (char*)tempNameptr;
            tempItemIDptr = Marshal.StringToHGlobalAuto(tempItem.ItemID);
            ptrBrowseElements[i].szItemID = (char*)tempItemIDptr;
        }
        result = m_Status;
        return result;
    }
}
