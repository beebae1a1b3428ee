/*
 * Immutable pair of a view type and its view-model type; neither is checked for null or for
 * compatibility.
 */
namespace DirectConnect
{
    using System;

    public class ViewViewModelDefine
    {
        public ViewViewModelDefine(Type viewType, Type viewModeType)
        {
            ViewType = viewType;
            ViewModelType = viewModeType;
        }

        public Type ViewType { get; private set; }
        public Type ViewModelType { get; private set; }
    }
}
