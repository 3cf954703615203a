namespace RALROVO.Diagrams.Wpf
{
   /// <summary>
   /// Индикация как выбирать элементы при выборе области на схеме
   /// </summary>
   public enum SelectType
   {
      /// <summary>
      /// Только объекты типа IDiagramElement
      /// </summary>
      AddElementsOnly,

      /// <summary>
      /// Все с первого верхнего объекта ДУ (IDiagramElement)
      /// или области действия предыдущей группы
      /// (без выбора самой группы,
      /// в такой последовательности до исчерпания списка)
      /// </summary>
      AddTopMostGroup,

      /// <summary>
      /// Все с первого верхнего объекта ДУ (IDiagramElement)
      /// или области действия предыдущей группы
      /// до исчерпания текущей группы и области ее действия
      /// (без выбора самой группы)
      /// </summary>
      AddLeastTopGroup,
   }

   /// <summary>
   /// Способ выделения объектов
   /// </summary>
   public enum SelectedSetOperationKind
   {
      /// <summary>
      /// Инвертирование текущего объекта. если уже выделен, то нужно отменить
      /// и наоборот
      /// </summary>
      Toggle,

      /// <summary>
      /// Обязательно добавить
      /// </summary>
      Add,

      /// <summary>
      /// Удалить
      /// </summary>
      Remove,
   }
}
