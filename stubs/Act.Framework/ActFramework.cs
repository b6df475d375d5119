namespace Act.Framework { public class ActFramework {} }
