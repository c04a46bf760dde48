/*
 * Holds a list of action strings as one data object.
 */
using System;
using System.Collections.Generic;

namespace Tanks2WP8.Data
{
    public class PartialActions
    {
        public List<String> Actions { get; set; }
    }
}
