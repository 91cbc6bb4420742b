namespace Dorlalix.Fore.Message {
    /// <summary>
    ///   Класс ресурса со строкой типа и т.д.
    /// </summary>
    // Этот класс был автоматически создан средством StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы внести или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Messages {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Messages() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Dorlalix.Fore.Message.Messages", typeof(Messages).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string AbstractEventNotImplemented {
            get {
                return ResourceManager.GetString("AbstractEventNotImplemented", resourceCulture);
            }
        }
        
        internal static string AbstractFinalClass {
            get {
                return ResourceManager.GetString("AbstractFinalClass", resourceCulture);
            }
        }
        
        internal static string AbstractInhereted {
            get {
                return ResourceManager.GetString("AbstractInhereted", resourceCulture);
            }
        }
        
        internal static string AbstractMethodNotImplemented {
            get {
                return ResourceManager.GetString("AbstractMethodNotImplemented", resourceCulture);
            }
        }
        
        internal static string AbstractMethodWasHidder {
            get {
                return ResourceManager.GetString("AbstractMethodWasHidder", resourceCulture);
            }
        }
        
        internal static string AbstractPropertyNotImplemented {
            get {
                return ResourceManager.GetString("AbstractPropertyNotImplemented", resourceCulture);
            }
        }
        
        internal static string AbstractUsing {
            get {
                return ResourceManager.GetString("AbstractUsing", resourceCulture);
            }
        }
        
        internal static string AccessorDescribed {
            get {
                return ResourceManager.GetString("AccessorDescribed", resourceCulture);
            }
        }
        
        internal static string AmbiciousEntryPoints {
            get {
                return ResourceManager.GetString("AmbiciousEntryPoints", resourceCulture);
            }
        }
        
        internal static string AmbigiousUsage {
            get {
                return ResourceManager.GetString("AmbigiousUsage", resourceCulture);
            }
        }
        
        internal static string AmbiguousCall {
            get {
                return ResourceManager.GetString("AmbiguousCall", resourceCulture);
            }
        }
        
        internal static string ArrayDimensionShouldBeInt {
            get {
                return ResourceManager.GetString("ArrayDimensionShouldBeInt", resourceCulture);
            }
        }
        
        internal static string ArrayDimensionShouldPositive {
            get {
                return ResourceManager.GetString("ArrayDimensionShouldPositive", resourceCulture);
            }
        }
        
        internal static string ArrayElemUsedAsMethod {
            get {
                return ResourceManager.GetString("ArrayElemUsedAsMethod", resourceCulture);
            }
        }
        
        internal static string ArrayInitializerShouldbeRectangle {
            get {
                return ResourceManager.GetString("ArrayInitializerShouldbeRectangle", resourceCulture);
            }
        }
        
        internal static string ArrayOfArrayError {
            get {
                return ResourceManager.GetString("ArrayOfArrayError", resourceCulture);
            }
        }
        
        internal static string ArrayOpenDimensionIsAllowedOnlyInTypesDeclaration {
            get {
                return ResourceManager.GetString("ArrayOpenDimensionIsAllowedOnlyInTypesDeclaration", resourceCulture);
            }
        }
        
        internal static string AssignToReadOnly {
            get {
                return ResourceManager.GetString("AssignToReadOnly", resourceCulture);
            }
        }
        
        internal static string AttributeClassNotFound {
            get {
                return ResourceManager.GetString("AttributeClassNotFound", resourceCulture);
            }
        }
        
        internal static string BreakContinueNotInLoop {
            get {
                return ResourceManager.GetString("BreakContinueNotInLoop", resourceCulture);
            }
        }
        
        internal static string CallNonSharedMethod {
            get {
                return ResourceManager.GetString("CallNonSharedMethod", resourceCulture);
            }
        }
        
        internal static string CalNonSharedFromType {
            get {
                return ResourceManager.GetString("CalNonSharedFromType", resourceCulture);
            }
        }
        
        internal static string CannotAccessProtectedInstanceMember {
            get {
                return ResourceManager.GetString("CannotAccessProtectedInstanceMember", resourceCulture);
            }
        }
        
        internal static string CanNotConvertMGToNonDelegate {
            get {
                return ResourceManager.GetString("CanNotConvertMGToNonDelegate", resourceCulture);
            }
        }
        
        internal static string CantGetOutFromFinally {
            get {
                return ResourceManager.GetString("CantGetOutFromFinally", resourceCulture);
            }
        }
        
        internal static string CantGetRef {
            get {
                return ResourceManager.GetString("CantGetRef", resourceCulture);
            }
        }
        
        internal static string CantOverride {
            get {
                return ResourceManager.GetString("CantOverride", resourceCulture);
            }
        }
        
        internal static string CantOverrideEvrentModif {
            get {
                return ResourceManager.GetString("CantOverrideEvrentModif", resourceCulture);
            }
        }
        
        internal static string CantOverrideModif {
            get {
                return ResourceManager.GetString("CantOverrideModif", resourceCulture);
            }
        }
        
        internal static string CantOverrideProperty {
            get {
                return ResourceManager.GetString("CantOverrideProperty", resourceCulture);
            }
        }
        
        internal static string CantOverridePropertyModif {
            get {
                return ResourceManager.GetString("CantOverridePropertyModif", resourceCulture);
            }
        }
        
        internal static string CantOverrideVirt {
            get {
                return ResourceManager.GetString("CantOverrideVirt", resourceCulture);
            }
        }
        
        internal static string CantUseFinal {
            get {
                return ResourceManager.GetString("CantUseFinal", resourceCulture);
            }
        }
        
        internal static string CastUnavailable {
            get {
                return ResourceManager.GetString("CastUnavailable", resourceCulture);
            }
        }
        
        internal static string ClassInheritance {
            get {
                return ResourceManager.GetString("ClassInheritance", resourceCulture);
            }
        }
        
        internal static string ConstDivByZero {
            get {
                return ResourceManager.GetString("ConstDivByZero", resourceCulture);
            }
        }
        
        internal static string ConstructorAlreadyDefined {
            get {
                return ResourceManager.GetString("ConstructorAlreadyDefined", resourceCulture);
            }
        }
        
        internal static string ConstructorNotFound {
            get {
                return ResourceManager.GetString("ConstructorNotFound", resourceCulture);
            }
        }
        
        internal static string ConstUsedAsMethod {
            get {
                return ResourceManager.GetString("ConstUsedAsMethod", resourceCulture);
            }
        }
        
        internal static string CycleInheritance {
            get {
                return ResourceManager.GetString("CycleInheritance", resourceCulture);
            }
        }
        
        internal static string CycleStruct {
            get {
                return ResourceManager.GetString("CycleStruct", resourceCulture);
            }
        }
        
        internal static string DontAllIndexesDefine {
            get {
                return ResourceManager.GetString("DontAllIndexesDefine", resourceCulture);
            }
        }
        
        internal static string DontMatchStaticProperty {
            get {
                return ResourceManager.GetString("DontMatchStaticProperty", resourceCulture);
            }
        }
        
        internal static string DoubleImports {
            get {
                return ResourceManager.GetString("DoubleImports", resourceCulture);
            }
        }
        
        internal static string DoubleModifier {
            get {
                return ResourceManager.GetString("DoubleModifier", resourceCulture);
            }
        }
        
        internal static string DoubleNamedMethod {
            get {
                return ResourceManager.GetString("DoubleNamedMethod", resourceCulture);
            }
        }
        
        internal static string DoublingIdentValue {
            get {
                return ResourceManager.GetString("DoublingIdentValue", resourceCulture);
            }
        }
        
        internal static string DoublingLabelCase {
            get {
                return ResourceManager.GetString("DoublingLabelCase", resourceCulture);
            }
        }
        
        internal static string DoublingParamsInAttr {
            get {
                return ResourceManager.GetString("DoublingParamsInAttr", resourceCulture);
            }
        }
        
        internal static string DoublingSysMethod {
            get {
                return ResourceManager.GetString("DoublingSysMethod", resourceCulture);
            }
        }
        
        internal static string DoublInterface {
            get {
                return ResourceManager.GetString("DoublInterface", resourceCulture);
            }
        }
        
        internal static string DuplicateAttributeUsing {
            get {
                return ResourceManager.GetString("DuplicateAttributeUsing", resourceCulture);
            }
        }
        
        internal static string EmptyBrackets {
            get {
                return ResourceManager.GetString("EmptyBrackets", resourceCulture);
            }
        }
        
        internal static string EnumInheritance {
            get {
                return ResourceManager.GetString("EnumInheritance", resourceCulture);
            }
        }
        
        internal static string EnumMemberExpected {
            get {
                return ResourceManager.GetString("EnumMemberExpected", resourceCulture);
            }
        }
        
        internal static string ERROR {
            get {
                return ResourceManager.GetString("ERROR", resourceCulture);
            }
        }
        
        internal static string ErrorDefaultConstructor {
            get {
                return ResourceManager.GetString("ErrorDefaultConstructor", resourceCulture);
            }
        }
        
        internal static string ErrorExpressionInStatement {
            get {
                return ResourceManager.GetString("ErrorExpressionInStatement", resourceCulture);
            }
        }
        
        internal static string ErrorInConstant {
            get {
                return ResourceManager.GetString("ErrorInConstant", resourceCulture);
            }
        }
        
        internal static string ErrorInExpr {
            get {
                return ResourceManager.GetString("ErrorInExpr", resourceCulture);
            }
        }
        
        internal static string ErrorName {
            get {
                return ResourceManager.GetString("ErrorName", resourceCulture);
            }
        }
        
        internal static string ErrorNewAbstractClass {
            get {
                return ResourceManager.GetString("ErrorNewAbstractClass", resourceCulture);
            }
        }
        
        internal static string ErrorStartEndName {
            get {
                return ResourceManager.GetString("ErrorStartEndName", resourceCulture);
            }
        }
        
        internal static string EventNotFound {
            get {
                return ResourceManager.GetString("EventNotFound", resourceCulture);
            }
        }
        
        internal static string ExampleCTORinStruct {
            get {
                return ResourceManager.GetString("ExampleCTORinStruct", resourceCulture);
            }
        }
        
        internal static string ExceptOrFinallyExpected {
            get {
                return ResourceManager.GetString("ExceptOrFinallyExpected", resourceCulture);
            }
        }
        
        internal static string ExemplarSharedUsing {
            get {
                return ResourceManager.GetString("ExemplarSharedUsing", resourceCulture);
            }
        }
        
        internal static string ExisitngNameClass {
            get {
                return ResourceManager.GetString("ExisitngNameClass", resourceCulture);
            }
        }
        
        internal static string ExpectedAttributeTarget {
            get {
                return ResourceManager.GetString("ExpectedAttributeTarget", resourceCulture);
            }
        }
        
        internal static string ExpectedClassMember {
            get {
                return ResourceManager.GetString("ExpectedClassMember", resourceCulture);
            }
        }
        
        internal static string ExpectedComma {
            get {
                return ResourceManager.GetString("ExpectedComma", resourceCulture);
            }
        }
        
        internal static string ExpectedCommaIdentifier {
            get {
                return ResourceManager.GetString("ExpectedCommaIdentifier", resourceCulture);
            }
        }
        
        internal static string ExpectedCommaRSquer {
            get {
                return ResourceManager.GetString("ExpectedCommaRSquer", resourceCulture);
            }
        }
        
        internal static string ExpectedExpression {
            get {
                return ResourceManager.GetString("ExpectedExpression", resourceCulture);
            }
        }
        
        internal static string ExpectedIdentifier {
            get {
                return ResourceManager.GetString("ExpectedIdentifier", resourceCulture);
            }
        }
        
        internal static string ExpectedImplicit {
            get {
                return ResourceManager.GetString("ExpectedImplicit", resourceCulture);
            }
        }
        
        internal static string ExpectedInterfaceMember {
            get {
                return ResourceManager.GetString("ExpectedInterfaceMember", resourceCulture);
            }
        }
        
        internal static string ExpectedKeyword {
            get {
                return ResourceManager.GetString("ExpectedKeyword", resourceCulture);
            }
        }
        
        internal static string ExpectedNamespaceAttributeImport {
            get {
                return ResourceManager.GetString("ExpectedNamespaceAttributeImport", resourceCulture);
            }
        }
        
        internal static string ExpectedNamespaceMember {
            get {
                return ResourceManager.GetString("ExpectedNamespaceMember", resourceCulture);
            }
        }
        
        internal static string ExpectedNumber {
            get {
                return ResourceManager.GetString("ExpectedNumber", resourceCulture);
            }
        }
        
        internal static string ExpectedOperation {
            get {
                return ResourceManager.GetString("ExpectedOperation", resourceCulture);
            }
        }
        
        internal static string ExpectedPropertyMembers {
            get {
                return ResourceManager.GetString("ExpectedPropertyMembers", resourceCulture);
            }
        }
        
        internal static string ExpectedRSquer {
            get {
                return ResourceManager.GetString("ExpectedRSquer", resourceCulture);
            }
        }
        
        internal static string ExpectedSemi {
            get {
                return ResourceManager.GetString("ExpectedSemi", resourceCulture);
            }
        }
        
        internal static string ExpectedSetBody {
            get {
                return ResourceManager.GetString("ExpectedSetBody", resourceCulture);
            }
        }
        
        internal static string ExpectedSetGet {
            get {
                return ResourceManager.GetString("ExpectedSetGet", resourceCulture);
            }
        }
        
        internal static string ExpectedString {
            get {
                return ResourceManager.GetString("ExpectedString", resourceCulture);
            }
        }
        
        internal static string ExpectedStringEnd {
            get {
                return ResourceManager.GetString("ExpectedStringEnd", resourceCulture);
            }
        }
        
        internal static string ExpectedStructMember {
            get {
                return ResourceManager.GetString("ExpectedStructMember", resourceCulture);
            }
        }
        
        internal static string ExpectedToken {
            get {
                return ResourceManager.GetString("ExpectedToken", resourceCulture);
            }
        }
        
        internal static string ExpectIDisposible {
            get {
                return ResourceManager.GetString("ExpectIDisposible", resourceCulture);
            }
        }
        
        internal static string ExplicitCastAvailable {
            get {
                return ResourceManager.GetString("ExplicitCastAvailable", resourceCulture);
            }
        }
        
        internal static string ExprTypesNotValid {
            get {
                return ResourceManager.GetString("ExprTypesNotValid", resourceCulture);
            }
        }
        
        internal static string FairlyPRopertyModif {
            get {
                return ResourceManager.GetString("FairlyPRopertyModif", resourceCulture);
            }
        }
        
        internal static string FieldUsedAsMethod {
            get {
                return ResourceManager.GetString("FieldUsedAsMethod", resourceCulture);
            }
        }
        
        internal static string ForAssignVar {
            get {
                return ResourceManager.GetString("ForAssignVar", resourceCulture);
            }
        }
        
        internal static string ForbiddenBaseClass {
            get {
                return ResourceManager.GetString("ForbiddenBaseClass", resourceCulture);
            }
        }
        
        internal static string GenericTypeNotFound {
            get {
                return ResourceManager.GetString("GenericTypeNotFound", resourceCulture);
            }
        }
        
        internal static string GlbAttrTargetNotFound {
            get {
                return ResourceManager.GetString("GlbAttrTargetNotFound", resourceCulture);
            }
        }
        
        internal static string HasNoneModifier {
            get {
                return ResourceManager.GetString("HasNoneModifier", resourceCulture);
            }
        }
        
        internal static string HasOnlyVarOutDifference {
            get {
                return ResourceManager.GetString("HasOnlyVarOutDifference", resourceCulture);
            }
        }
        
        internal static string HasOutModifier {
            get {
                return ResourceManager.GetString("HasOutModifier", resourceCulture);
            }
        }
        
        internal static string HasVarModifier {
            get {
                return ResourceManager.GetString("HasVarModifier", resourceCulture);
            }
        }
        
        internal static string HaveNoOverloadedMethod {
            get {
                return ResourceManager.GetString("HaveNoOverloadedMethod", resourceCulture);
            }
        }
        
        internal static string HaveNoProp {
            get {
                return ResourceManager.GetString("HaveNoProp", resourceCulture);
            }
        }
        
        internal static string HaveParamArray {
            get {
                return ResourceManager.GetString("HaveParamArray", resourceCulture);
            }
        }
        
        internal static string HideEvent {
            get {
                return ResourceManager.GetString("HideEvent", resourceCulture);
            }
        }
        
        internal static string HideInterfaceEvent {
            get {
                return ResourceManager.GetString("HideInterfaceEvent", resourceCulture);
            }
        }
        
        internal static string HideInterfaceMethod {
            get {
                return ResourceManager.GetString("HideInterfaceMethod", resourceCulture);
            }
        }
        
        internal static string HideInterfaceProperty {
            get {
                return ResourceManager.GetString("HideInterfaceProperty", resourceCulture);
            }
        }
        
        internal static string IdentifierNotFound {
            get {
                return ResourceManager.GetString("IdentifierNotFound", resourceCulture);
            }
        }
        
        internal static string ImplementInNonAbstrctMethodAbstractType {
            get {
                return ResourceManager.GetString("ImplementInNonAbstrctMethodAbstractType", resourceCulture);
            }
        }
        
        internal static string IndexerNotInt {
            get {
                return ResourceManager.GetString("IndexerNotInt", resourceCulture);
            }
        }
        
        internal static string INFO {
            get {
                return ResourceManager.GetString("INFO", resourceCulture);
            }
        }
        
        internal static string InterfaceDeriveClass {
            get {
                return ResourceManager.GetString("InterfaceDeriveClass", resourceCulture);
            }
        }
        
        internal static string InterfaceEventNotSet {
            get {
                return ResourceManager.GetString("InterfaceEventNotSet", resourceCulture);
            }
        }
        
        internal static string InterfaceHasNoModifiers {
            get {
                return ResourceManager.GetString("InterfaceHasNoModifiers", resourceCulture);
            }
        }
        
        internal static string InterfaceInheritance {
            get {
                return ResourceManager.GetString("InterfaceInheritance", resourceCulture);
            }
        }
        
        internal static string InterfaceMemberModifier {
            get {
                return ResourceManager.GetString("InterfaceMemberModifier", resourceCulture);
            }
        }
        
        internal static string InterfaceMethodNotSet {
            get {
                return ResourceManager.GetString("InterfaceMethodNotSet", resourceCulture);
            }
        }
        
        internal static string InterfaceNameAmbiguity {
            get {
                return ResourceManager.GetString("InterfaceNameAmbiguity", resourceCulture);
            }
        }
        
        internal static string InternalCompilerError {
            get {
                return ResourceManager.GetString("InternalCompilerError", resourceCulture);
            }
        }
        
        internal static string iSaSoperationNotLegal {
            get {
                return ResourceManager.GetString("iSaSoperationNotLegal", resourceCulture);
            }
        }
        
        internal static string IsNotEnumirableOrCollection {
            get {
                return ResourceManager.GetString("IsNotEnumirableOrCollection", resourceCulture);
            }
        }
        
        internal static string mayCalculateOnly {
            get {
                return ResourceManager.GetString("mayCalculateOnly", resourceCulture);
            }
        }
        
        internal static string MemberAlreadyDefine {
            get {
                return ResourceManager.GetString("MemberAlreadyDefine", resourceCulture);
            }
        }
        
        internal static string MemberNamedAsClassError {
            get {
                return ResourceManager.GetString("MemberNamedAsClassError", resourceCulture);
            }
        }
        
        internal static string MemberUniqueViolation {
            get {
                return ResourceManager.GetString("MemberUniqueViolation", resourceCulture);
            }
        }
        
        internal static string MethodAlreadyDefined {
            get {
                return ResourceManager.GetString("MethodAlreadyDefined", resourceCulture);
            }
        }
        
        internal static string MethodIsHidden {
            get {
                return ResourceManager.GetString("MethodIsHidden", resourceCulture);
            }
        }
        
        internal static string MethodNameExpected {
            get {
                return ResourceManager.GetString("MethodNameExpected", resourceCulture);
            }
        }
        
        internal static string MethodNotalidInContext {
            get {
                return ResourceManager.GetString("MethodNotalidInContext", resourceCulture);
            }
        }
        
        internal static string MethodNotFound {
            get {
                return ResourceManager.GetString("MethodNotFound", resourceCulture);
            }
        }
        
        internal static string MethodNotFoundInInterface {
            get {
                return ResourceManager.GetString("MethodNotFoundInInterface", resourceCulture);
            }
        }
        
        internal static string MissCondition {
            get {
                return ResourceManager.GetString("MissCondition", resourceCulture);
            }
        }
        
        internal static string MissingBegin {
            get {
                return ResourceManager.GetString("MissingBegin", resourceCulture);
            }
        }
        
        internal static string MissingParam {
            get {
                return ResourceManager.GetString("MissingParam", resourceCulture);
            }
        }
        
        internal static string ModuleShouldHaveExtension {
            get {
                return ResourceManager.GetString("ModuleShouldHaveExtension", resourceCulture);
            }
        }
        
        internal static string MoreThenOneSharedConstructor {
            get {
                return ResourceManager.GetString("MoreThenOneSharedConstructor", resourceCulture);
            }
        }
        
        internal static string MultipleInheritance {
            get {
                return ResourceManager.GetString("MultipleInheritance", resourceCulture);
            }
        }
        
        internal static string NamedAttributeParamNotFuond {
            get {
                return ResourceManager.GetString("NamedAttributeParamNotFuond", resourceCulture);
            }
        }
        
        internal static string NameSpaceNotFound {
            get {
                return ResourceManager.GetString("NameSpaceNotFound", resourceCulture);
            }
        }
        
        internal static string NewExprRequires {
            get {
                return ResourceManager.GetString("NewExprRequires", resourceCulture);
            }
        }
        
        internal static string NewLineInString {
            get {
                return ResourceManager.GetString("NewLineInString", resourceCulture);
            }
        }
        
        internal static string NewNotOverrided {
            get {
                return ResourceManager.GetString("NewNotOverrided", resourceCulture);
            }
        }
        
        internal static string NewNotOverridedInterface {
            get {
                return ResourceManager.GetString("NewNotOverridedInterface", resourceCulture);
            }
        }
        
        internal static string NotAllCodeReturnsValues {
            get {
                return ResourceManager.GetString("NotAllCodeReturnsValues", resourceCulture);
            }
        }
        
        internal static string NotAllOutParamsInitialized {
            get {
                return ResourceManager.GetString("NotAllOutParamsInitialized", resourceCulture);
            }
        }
        
        internal static string NotAttributeClass {
            get {
                return ResourceManager.GetString("NotAttributeClass", resourceCulture);
            }
        }
        
        internal static string NotFoundSimpleProperty {
            get {
                return ResourceManager.GetString("NotFoundSimpleProperty", resourceCulture);
            }
        }
        
        internal static string NotValidnamedParametr {
            get {
                return ResourceManager.GetString("NotValidnamedParametr", resourceCulture);
            }
        }
        
        internal static string ObjectNotFound {
            get {
                return ResourceManager.GetString("ObjectNotFound", resourceCulture);
            }
        }
        
        internal static string operationNotLegal {
            get {
                return ResourceManager.GetString("operationNotLegal", resourceCulture);
            }
        }
        
        internal static string OptionalCall {
            get {
                return ResourceManager.GetString("OptionalCall", resourceCulture);
            }
        }
        
        internal static string OutParamNotInitialized {
            get {
                return ResourceManager.GetString("OutParamNotInitialized", resourceCulture);
            }
        }
        
        internal static string ParamArgModifiersDiffer {
            get {
                return ResourceManager.GetString("ParamArgModifiersDiffer", resourceCulture);
            }
        }
        
        internal static string ParamArrayIncorrect {
            get {
                return ResourceManager.GetString("ParamArrayIncorrect", resourceCulture);
            }
        }
        
        internal static string PartialDifferentInheritanceModifiers {
            get {
                return ResourceManager.GetString("PartialDifferentInheritanceModifiers", resourceCulture);
            }
        }
        
        internal static string PartialDifferentModifiers {
            get {
                return ResourceManager.GetString("PartialDifferentModifiers", resourceCulture);
            }
        }
        
        internal static string PartialDifferentParents {
            get {
                return ResourceManager.GetString("PartialDifferentParents", resourceCulture);
            }
        }
        
        internal static string PartialDifferentTypes {
            get {
                return ResourceManager.GetString("PartialDifferentTypes", resourceCulture);
            }
        }
        
        internal static string PropertyFunc {
            get {
                return ResourceManager.GetString("PropertyFunc", resourceCulture);
            }
        }
        
        internal static string PropertyIsHidden {
            get {
                return ResourceManager.GetString("PropertyIsHidden", resourceCulture);
            }
        }
        
        internal static string PropertyNotFound {
            get {
                return ResourceManager.GetString("PropertyNotFound", resourceCulture);
            }
        }
        
        internal static string PropertyProc {
            get {
                return ResourceManager.GetString("PropertyProc", resourceCulture);
            }
        }
        
        internal static string PropertyUsedAsMethod {
            get {
                return ResourceManager.GetString("PropertyUsedAsMethod", resourceCulture);
            }
        }
        
        internal static string ReadOnlyProperty {
            get {
                return ResourceManager.GetString("ReadOnlyProperty", resourceCulture);
            }
        }
        
        internal static string RefParamTypesDiffer {
            get {
                return ResourceManager.GetString("RefParamTypesDiffer", resourceCulture);
            }
        }
        
        internal static string RValueRequired {
            get {
                return ResourceManager.GetString("RValueRequired", resourceCulture);
            }
        }
        
        internal static string SetMethodNotFound {
            get {
                return ResourceManager.GetString("SetMethodNotFound", resourceCulture);
            }
        }
        
        internal static string ShakedSimpleInline {
            get {
                return ResourceManager.GetString("ShakedSimpleInline", resourceCulture);
            }
        }
        
        internal static string SharedConstructorHaveParams {
            get {
                return ResourceManager.GetString("SharedConstructorHaveParams", resourceCulture);
            }
        }
        
        internal static string SharedNonPrivateConstructor {
            get {
                return ResourceManager.GetString("SharedNonPrivateConstructor", resourceCulture);
            }
        }
        
        internal static string StaticSelfUsing {
            get {
                return ResourceManager.GetString("StaticSelfUsing", resourceCulture);
            }
        }
        
        internal static string StructInheritance {
            get {
                return ResourceManager.GetString("StructInheritance", resourceCulture);
            }
        }
        
        internal static string SubHasReturnExpr {
            get {
                return ResourceManager.GetString("SubHasReturnExpr", resourceCulture);
            }
        }
        
        internal static string SubUsedAsFunction {
            get {
                return ResourceManager.GetString("SubUsedAsFunction", resourceCulture);
            }
        }
        
        internal static string TypeAlreadyDefined {
            get {
                return ResourceManager.GetString("TypeAlreadyDefined", resourceCulture);
            }
        }
        
        internal static string TypeInParen {
            get {
                return ResourceManager.GetString("TypeInParen", resourceCulture);
            }
        }
        
        internal static string TypeIsSealed {
            get {
                return ResourceManager.GetString("TypeIsSealed", resourceCulture);
            }
        }
        
        internal static string TypeNotFound {
            get {
                return ResourceManager.GetString("TypeNotFound", resourceCulture);
            }
        }
        
        internal static string TypePropertyField {
            get {
                return ResourceManager.GetString("TypePropertyField", resourceCulture);
            }
        }
        
        internal static string TypePropertyMethod {
            get {
                return ResourceManager.GetString("TypePropertyMethod", resourceCulture);
            }
        }
        
        internal static string TypeUsedAsVar {
            get {
                return ResourceManager.GetString("TypeUsedAsVar", resourceCulture);
            }
        }
        
        internal static string TypeUsingAmbigous {
            get {
                return ResourceManager.GetString("TypeUsingAmbigous", resourceCulture);
            }
        }
        
        internal static string UnableUsingModificator {
            get {
                return ResourceManager.GetString("UnableUsingModificator", resourceCulture);
            }
        }
        
        internal static string unaryOperationNotLegal {
            get {
                return ResourceManager.GetString("unaryOperationNotLegal", resourceCulture);
            }
        }
        
        internal static string UnclosedComment {
            get {
                return ResourceManager.GetString("UnclosedComment", resourceCulture);
            }
        }
        
        internal static string UnexistentMember {
            get {
                return ResourceManager.GetString("UnexistentMember", resourceCulture);
            }
        }
        
        internal static string UnexpactedEof {
            get {
                return ResourceManager.GetString("UnexpactedEof", resourceCulture);
            }
        }
        
        internal static string UnexpectedNamespaceModifiers {
            get {
                return ResourceManager.GetString("UnexpectedNamespaceModifiers", resourceCulture);
            }
        }
        
        internal static string UnknownId {
            get {
                return ResourceManager.GetString("UnknownId", resourceCulture);
            }
        }
        
        internal static string UnknownMethod {
            get {
                return ResourceManager.GetString("UnknownMethod", resourceCulture);
            }
        }
        
        internal static string UnknownObject {
            get {
                return ResourceManager.GetString("UnknownObject", resourceCulture);
            }
        }
        
        internal static string UnsuspectedEOF {
            get {
                return ResourceManager.GetString("UnsuspectedEOF", resourceCulture);
            }
        }
        
        internal static string UseDefaultNSAndDirect {
            get {
                return ResourceManager.GetString("UseDefaultNSAndDirect", resourceCulture);
            }
        }
        
        internal static string UsedLocalVar {
            get {
                return ResourceManager.GetString("UsedLocalVar", resourceCulture);
            }
        }
        
        internal static string UsingNonSharedField {
            get {
                return ResourceManager.GetString("UsingNonSharedField", resourceCulture);
            }
        }
        
        internal static string UsingSharedMethodAsUnshared {
            get {
                return ResourceManager.GetString("UsingSharedMethodAsUnshared", resourceCulture);
            }
        }
        
        internal static string ValueExpected {
            get {
                return ResourceManager.GetString("ValueExpected", resourceCulture);
            }
        }
        
        internal static string VarAlredyDefined {
            get {
                return ResourceManager.GetString("VarAlredyDefined", resourceCulture);
            }
        }
        
        internal static string VarCallProperty {
            get {
                return ResourceManager.GetString("VarCallProperty", resourceCulture);
            }
        }
        
        internal static string VarReadOnly {
            get {
                return ResourceManager.GetString("VarReadOnly", resourceCulture);
            }
        }
        
        internal static string VarUsedAsMethod {
            get {
                return ResourceManager.GetString("VarUsedAsMethod", resourceCulture);
            }
        }
        
        internal static string WARN {
            get {
                return ResourceManager.GetString("WARN", resourceCulture);
            }
        }
        
        internal static string WarnNoEntryPoint {
            get {
                return ResourceManager.GetString("WarnNoEntryPoint", resourceCulture);
            }
        }
        
        internal static string WriteOnlyProperty {
            get {
                return ResourceManager.GetString("WriteOnlyProperty", resourceCulture);
            }
        }
        
        internal static string WrongAbstractMethod {
            get {
                return ResourceManager.GetString("WrongAbstractMethod", resourceCulture);
            }
        }
        
        internal static string WrongArrayExpr {
            get {
                return ResourceManager.GetString("WrongArrayExpr", resourceCulture);
            }
        }
        
        internal static string WrongArrayIndexSize {
            get {
                return ResourceManager.GetString("WrongArrayIndexSize", resourceCulture);
            }
        }
        
        internal static string WrongAssigmentOP {
            get {
                return ResourceManager.GetString("WrongAssigmentOP", resourceCulture);
            }
        }
        
        internal static string WrongAttributeParam {
            get {
                return ResourceManager.GetString("WrongAttributeParam", resourceCulture);
            }
        }
        
        internal static string WrongChar {
            get {
                return ResourceManager.GetString("WrongChar", resourceCulture);
            }
        }
        
        internal static string WrongChildScope {
            get {
                return ResourceManager.GetString("WrongChildScope", resourceCulture);
            }
        }
        
        internal static string WrongChildScopeInterface {
            get {
                return ResourceManager.GetString("WrongChildScopeInterface", resourceCulture);
            }
        }
        
        internal static string WrongClassModifier {
            get {
                return ResourceManager.GetString("WrongClassModifier", resourceCulture);
            }
        }
        
        internal static string WrongClassModifiers {
            get {
                return ResourceManager.GetString("WrongClassModifiers", resourceCulture);
            }
        }
        
        internal static string WrongClassName {
            get {
                return ResourceManager.GetString("WrongClassName", resourceCulture);
            }
        }
        
        internal static string WrongConstLValue {
            get {
                return ResourceManager.GetString("WrongConstLValue", resourceCulture);
            }
        }
        
        internal static string WrongConstModifier {
            get {
                return ResourceManager.GetString("WrongConstModifier", resourceCulture);
            }
        }
        
        internal static string WrongConstructorModifier {
            get {
                return ResourceManager.GetString("WrongConstructorModifier", resourceCulture);
            }
        }
        
        internal static string WrongDelegateCall {
            get {
                return ResourceManager.GetString("WrongDelegateCall", resourceCulture);
            }
        }
        
        internal static string WrongDelegateInit {
            get {
                return ResourceManager.GetString("WrongDelegateInit", resourceCulture);
            }
        }
        
        internal static string WrongDelegateModifier {
            get {
                return ResourceManager.GetString("WrongDelegateModifier", resourceCulture);
            }
        }
        
        internal static string WrongEnumBaseType {
            get {
                return ResourceManager.GetString("WrongEnumBaseType", resourceCulture);
            }
        }
        
        internal static string WrongEnumModifier {
            get {
                return ResourceManager.GetString("WrongEnumModifier", resourceCulture);
            }
        }
        
        internal static string WrongEventAccess {
            get {
                return ResourceManager.GetString("WrongEventAccess", resourceCulture);
            }
        }
        
        internal static string WrongEventModifier {
            get {
                return ResourceManager.GetString("WrongEventModifier", resourceCulture);
            }
        }
        
        internal static string WrongEventType {
            get {
                return ResourceManager.GetString("WrongEventType", resourceCulture);
            }
        }
        
        internal static string WrongExpr {
            get {
                return ResourceManager.GetString("WrongExpr", resourceCulture);
            }
        }
        
        internal static string WrongFieldModifier {
            get {
                return ResourceManager.GetString("WrongFieldModifier", resourceCulture);
            }
        }
        
        internal static string WrongGlobalModifier {
            get {
                return ResourceManager.GetString("WrongGlobalModifier", resourceCulture);
            }
        }
        
        internal static string WrongId {
            get {
                return ResourceManager.GetString("WrongId", resourceCulture);
            }
        }
        
        internal static string WrongImplementModifer {
            get {
                return ResourceManager.GetString("WrongImplementModifer", resourceCulture);
            }
        }
        
        internal static string WrongInhereted {
            get {
                return ResourceManager.GetString("WrongInhereted", resourceCulture);
            }
        }
        
        internal static string WrongInheritedSelf {
            get {
                return ResourceManager.GetString("WrongInheritedSelf", resourceCulture);
            }
        }
        
        internal static string WrongInitField {
            get {
                return ResourceManager.GetString("WrongInitField", resourceCulture);
            }
        }
        
        internal static string WrongInterfaceModifier {
            get {
                return ResourceManager.GetString("WrongInterfaceModifier", resourceCulture);
            }
        }
        
        internal static string WrongLeftPartOfAssignmetn {
            get {
                return ResourceManager.GetString("WrongLeftPartOfAssignmetn", resourceCulture);
            }
        }
        
        internal static string WrongLValue {
            get {
                return ResourceManager.GetString("WrongLValue", resourceCulture);
            }
        }
        
        internal static string WrongMethodModifier {
            get {
                return ResourceManager.GetString("WrongMethodModifier", resourceCulture);
            }
        }
        
        internal static string WrongMethodName {
            get {
                return ResourceManager.GetString("WrongMethodName", resourceCulture);
            }
        }
        
        internal static string WrongMethodUsing {
            get {
                return ResourceManager.GetString("WrongMethodUsing", resourceCulture);
            }
        }
        
        internal static string WrongNamespaceTypeModifier {
            get {
                return ResourceManager.GetString("WrongNamespaceTypeModifier", resourceCulture);
            }
        }
        
        internal static string WrongNumber {
            get {
                return ResourceManager.GetString("WrongNumber", resourceCulture);
            }
        }
        
        internal static string WrongParamCountForProperty {
            get {
                return ResourceManager.GetString("WrongParamCountForProperty", resourceCulture);
            }
        }
        
        internal static string WrongParamOrreturnTypeScope {
            get {
                return ResourceManager.GetString("WrongParamOrreturnTypeScope", resourceCulture);
            }
        }
        
        internal static string WrongParamSelf {
            get {
                return ResourceManager.GetString("WrongParamSelf", resourceCulture);
            }
        }
        
        internal static string WrongPropertyIndexCount {
            get {
                return ResourceManager.GetString("WrongPropertyIndexCount", resourceCulture);
            }
        }
        
        internal static string WrongPropertyModifier {
            get {
                return ResourceManager.GetString("WrongPropertyModifier", resourceCulture);
            }
        }
        
        internal static string WrongPropertyOverload {
            get {
                return ResourceManager.GetString("WrongPropertyOverload", resourceCulture);
            }
        }
        
        internal static string WrongPropertyUsing {
            get {
                return ResourceManager.GetString("WrongPropertyUsing", resourceCulture);
            }
        }
        
        internal static string WrongRaise {
            get {
                return ResourceManager.GetString("WrongRaise", resourceCulture);
            }
        }
        
        internal static string WrongRaiseExpression {
            get {
                return ResourceManager.GetString("WrongRaiseExpression", resourceCulture);
            }
        }
        
        internal static string WrongRaiseWithoutExpression {
            get {
                return ResourceManager.GetString("WrongRaiseWithoutExpression", resourceCulture);
            }
        }
        
        internal static string WrongRank {
            get {
                return ResourceManager.GetString("WrongRank", resourceCulture);
            }
        }
        
        internal static string WrongRankArrayAssigment {
            get {
                return ResourceManager.GetString("WrongRankArrayAssigment", resourceCulture);
            }
        }
        
        internal static string WrongRankArrayInitialization {
            get {
                return ResourceManager.GetString("WrongRankArrayInitialization", resourceCulture);
            }
        }
        
        internal static string WrongReturnTyeOverride {
            get {
                return ResourceManager.GetString("WrongReturnTyeOverride", resourceCulture);
            }
        }
        
        internal static string WrongStaticUnstaticUsing {
            get {
                return ResourceManager.GetString("WrongStaticUnstaticUsing", resourceCulture);
            }
        }
        
        internal static string WrongStepConstant {
            get {
                return ResourceManager.GetString("WrongStepConstant", resourceCulture);
            }
        }
        
        internal static string WrongStructConstructor {
            get {
                return ResourceManager.GetString("WrongStructConstructor", resourceCulture);
            }
        }
        
        internal static string WrongStructMemberModifier {
            get {
                return ResourceManager.GetString("WrongStructMemberModifier", resourceCulture);
            }
        }
        
        internal static string WrongStructModifier {
            get {
                return ResourceManager.GetString("WrongStructModifier", resourceCulture);
            }
        }
        
        internal static string WrongTypeArrayAssigment {
            get {
                return ResourceManager.GetString("WrongTypeArrayAssigment", resourceCulture);
            }
        }
        
        internal static string WrongUnicodeSeq {
            get {
                return ResourceManager.GetString("WrongUnicodeSeq", resourceCulture);
            }
        }
        
        internal static string WrongUsage {
            get {
                return ResourceManager.GetString("WrongUsage", resourceCulture);
            }
        }
        
        internal static string WrongUsageCtor {
            get {
                return ResourceManager.GetString("WrongUsageCtor", resourceCulture);
            }
        }
        
        internal static string WrongUsingEvent {
            get {
                return ResourceManager.GetString("WrongUsingEvent", resourceCulture);
            }
        }
        
        internal static string WrongUsingMethod {
            get {
                return ResourceManager.GetString("WrongUsingMethod", resourceCulture);
            }
        }
        
        internal static string WrongUsingMogifiersInInterface {
            get {
                return ResourceManager.GetString("WrongUsingMogifiersInInterface", resourceCulture);
            }
        }
        
        internal static string WrongUsingSquare {
            get {
                return ResourceManager.GetString("WrongUsingSquare", resourceCulture);
            }
        }
        
        internal static string WrongVisibilityField {
            get {
                return ResourceManager.GetString("WrongVisibilityField", resourceCulture);
            }
        }
    }
}
