namespace LiteActivate
{
    //Default Publisher for all GarreZa.
    internal static class Publisher
    {
        /// <summary>
        /// This is a compile-time constant, so every use takes this literal value.
        /// </summary>
        public const string PUBLISHER_ID = "PUBLISHER_ID_PLACEHOLDER";
    }
}
