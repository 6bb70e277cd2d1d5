/*
 * Keeps values under string names in a dictionary, read and written through the indexer.
 */
using System.Collections.Generic;

namespace AccompanyPC.Models
{
    public class ACCManager
    {
        // 실제 값을 저장하는 Dictionary
        private Dictionary<string, object> _values = new Dictionary<string, object>();

        // 동적 프로퍼티 access를 위한 인덱서
        public object this[string propertyName]
        {
            get
            {
                if (_values.ContainsKey(propertyName))
                {
                    return _values[propertyName];
                }
                else
                {
                    // Unknown names return an empty string, not null, and throw nothing.
                    return "";
                }
                
            }
            set
            {
                // Setting overwrites any earlier value for the same name.
                _values[propertyName] = value;
            }
        }
    }
}
