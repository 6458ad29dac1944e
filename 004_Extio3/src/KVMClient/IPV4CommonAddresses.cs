namespace KVMClient
{
    /// <summary>
    /// Well-known IPv4 address bounds.
    /// </summary>
    public static class IPV4CommonAddresses
    {
        /// <summary>
        /// Gets the lowest multicast address, 224.0.0.0.
        /// </summary>
        public static IPV4Address MulticastMinimum => new IPV4Address(unchecked((int)0xE0000000));

        /// <summary>
        /// Gets the highest multicast address, 239.255.255.255.
        /// </summary>
        public static IPV4Address MulticastMaximum => new IPV4Address(unchecked((int)0xEFFFFFFF));
    }
}
