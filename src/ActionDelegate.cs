using UnityEngine;
using System;

public class ActionDelegate {
   public virtual void Execute(object obj) {

   }
}

//use this when you need to pass a custom type as argument
public class ActionDelegateResponder<T> : ActionDelegate{
   public Action<T> onChange;


   public ActionDelegateResponder(Action<T> action) {
      this.onChange = action;
   }

   /// <summary>
   /// The cast throws if obj is not a T, or if obj is null and T is a value type.
   /// </summary>
   public override void Execute(object obj) {
      if (null != onChange) {
         onChange((T)obj);
      }
   }
}
