// Namespaces that src names only in using directives; nothing of theirs is used, so they stay empty.
namespace JalleLor.Common { }
namespace Pool { }
namespace Assets.Scripts.Selveto { }
