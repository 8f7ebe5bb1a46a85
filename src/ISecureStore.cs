namespace Natija
{
    // The platform's secure storage (Android Keystore, iOS Keychain).
    public interface ISecureStore
    {
        string Get(string key);
        void Set(string key, string value);
    }
}
