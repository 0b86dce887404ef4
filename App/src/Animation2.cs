// The joint-limit types and reconstruction modes that files reach as Animation2.* stand in App.Views.
global using Animation2 = App.Views;
