// Namespaces 419's files import and use nothing from: declared empty.
namespace ApiLib { }
