/*
 * Holds fixed Guid identifiers as public static fields, each parsed from a string literal when the
 * class is first used; nothing in the class reads or changes them after that.
 */
namespace Alrinor.Scanning.Data
{
    using System;

    /// <summary>
    /// Contains Guids of type that are installed per default by Alrinor.
    /// </summary>
    public static class FactoryDefaultTargetId
    {
        /// <summary>
        /// Guid parsing ignores the case of hex letters, so the lowercase and uppercase literals
        /// mixed in this list give values that compare equal to Guids parsed from either spelling.
        /// </summary>
        public static Guid BWTarget3Inch = new Guid("58f60113-def7-42ff-8a2e-f975fb5510c7");
        public static Guid BWTarget4Inch = new Guid("949A1C58-E5E2-4FB2-98CD-EF3EB40EFF9D");
        public static Guid BWTwinTop = new Guid("915e554b-7b6e-482b-bda6-b6d059d3cfeb");
        public static Guid BWTwinBottom = new Guid("3b12bb1c-1da6-4d31-ae63-b9325cc9484f");
        public static Guid BWTwinTopExt = new Guid("6e7dec2a-1a31-45ea-bd2b-6bae36bf5cb3");
        public static Guid BWTwinBottomExt = new Guid("8b0c4aa2-20d6-49dd-8b5c-b7ad94b3dbfd");

        /// <summary>
        /// Each value in this second group is its own literal and is not derived from the group
        /// above.
        /// </summary>
        public static Guid BlackWhite3Inch_user = new Guid("a0958b79-58d6-46bd-844b-f68c9271e43f");
        public static Guid BwTarget4InchUser = new Guid("8676CD31-8B9D-4408-B592-1BF74E92B851");
        public static Guid BlackWhite = new Guid("BE7B17C6-650C-495A-9EB7-672266AFE5C7");
        public static Guid HdsSphere = new Guid("07BBEC15-F29B-44A6-BD5F-76B0FDF3551F");
        public static Guid BlackWhite_user = new Guid("B1036E7D-D9F6-4733-B787-95C0A40D2871");
        public static Guid HdsSphere_user = new Guid("E9C43286-0CB0-426B-9201-F9E354EA2EFE");

    }
}
