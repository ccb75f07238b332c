/*
 * Serializable named combo that lists its moves by string and carries an enabled flag.
 */
using System;
using System.Collections.Generic;

namespace com.galrarex {
    [Serializable]
    public class ComboConfig {
        public String comboName;
        public Boolean enabled;
        public List<String> moves;
    }
}
