/*
 * Column header that applies its template only for headers whose role is not Normal.
 */
using System.Windows.Controls;

namespace Jalmenex.STEditor.Infrastructure.Details.Styles
{
  public class NonResizableGridViewColumnHeader : GridViewColumnHeader
  {
    public override void OnApplyTemplate()
    {
      if (Role != GridViewColumnHeaderRole.Normal)
        base.OnApplyTemplate();
    }
  }
}
