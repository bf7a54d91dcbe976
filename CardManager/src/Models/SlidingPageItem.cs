/*
 * Plain holder for a title, icon source, target Type, navigation Action and backup strategy list;
 * DisplayforBackupStrategies starts null until assigned.
 */
using CardManager.Config;
using System;
using System.Collections.Generic;

namespace CardManager.Models
{
    public class SlidingPageItem
    {
        Type _targetType;
        Action _navMethod;

        public string Title { get; set; }
        public string IconSource { get; set; }
        public Type TargetType { get { return _targetType; } set { _targetType = value; } }
        public Action NavMethod { get { return _navMethod; } set { _navMethod = value; } }
        public List<BackupStrategyEnum> DisplayforBackupStrategies { get; set; }
    }
}
