/*
 * Picks the online suggestion source named by the app config's AutoCompleteProvider setting,
 * compared through CommonUtilities.EqualsIgnoreCase; any other value gives null, so callers must
 * handle having no provider.
 */
namespace Music;

public abstract class OnlineAutoCompleteProvider : AutoCompleteProvider<string>
{
    public static OnlineAutoCompleteProvider? CreateOnlineAutoCompleteProvider_Nullable()
    {
        string? autoCompleteProvider = AppSettingsData.Store.Instance.AppConfig.AutoCompleteProvider;
        if (CommonUtilities.EqualsIgnoreCase("FunctionAutoCompleteProvider", autoCompleteProvider))
        {
            return new FunctionAutoCompleteProvider();
        }

        if (CommonUtilities.EqualsIgnoreCase("GoogleAutoCompleteProvider", autoCompleteProvider))
        {
            return new GoogleAutoCompleteProvider();
        }

        return null;
    }
}
