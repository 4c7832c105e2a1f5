using System.Collections.Generic;
using Amazon.SQS.Model;

namespace Utilities.SQS
{
    public static class SQSUtils
    {
        // SQS refuses an attribute with no value: such a pair is left out.
        public static void CopyExtraAttributes(Dictionary<string, MessageAttributeValue> attributes, Dictionary<string, string> extraAttributes)
        {
            foreach (var pair in extraAttributes)
            {
                if (string.IsNullOrEmpty(pair.Value)) continue;
                // A key already present is overwritten. Every value is sent as a String attribute.
                attributes[pair.Key] = new MessageAttributeValue { DataType = "String", StringValue = pair.Value };
            }
        }
    }
}
