public interface IHostedView
{
    System.Windows.UIElement GetElement();
    void SetElement(System.Windows.UIElement element);
    void Attach(Skeleton skeleton);
    string GetTitle();
    bool HasTitle(string title);
}
